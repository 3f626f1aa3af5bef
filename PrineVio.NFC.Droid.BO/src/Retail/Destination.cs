/*
 * Delivery destination with contacts and numeric PINs. GeneratePINs keeps an existing list whose
 * count equals PinCount, even if PinLength has since changed. Otherwise it creates PinCount values
 * from Utils.GenerateUid(PinLength), three of length six by default.
 */
namespace PrineVio.NFC.Droid.BO.Retail
{
	using System;
	using System.Collections.Generic;
	using BRIDALIA.Loggers;
	using PrineVio.NFC.Droid.Utilities;

	public class Destination
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public int PinCount { get; set; } = 3;
		
		public int PinLength { get; set; } = 6;
		
		public List<ulong?> Pins { get; set; }

		public string Address { get; set; }

		public List<Contact> Contacts { get; set; }

		public void GeneratePINs()
		{
			if (this.Pins != null && this.Pins.Count == this.PinCount)
			{
				return;
			}

			// The new list is assigned before filling, so a failure partway leaves a partial list
			// in Pins after logging.
			this.Pins = new List<ulong?>();

			try
			{
				for (int i = 0; i < this.PinCount; i++)
				{
					this.Pins.Add(Utils.GenerateUid(this.PinLength));
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogError("fail at GeneratePins", ex);
				throw ex;
			}
		}
	}
}

/*
 * Customer record with its id, name and delivery destination.
 */
namespace PrineVio.NFC.Droid.BO.Retail
{
	public class Customer
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public Destination Destination { get; set; }
	}
}

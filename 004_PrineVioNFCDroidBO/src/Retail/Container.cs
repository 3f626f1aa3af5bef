namespace PrineVio.NFC.Droid.BO.Retail
{
	/// <summary>
	/// Container with its attached security lock.
	/// </summary>
	public class Container
	{
		public string Id { get; set; }

		public SecurityLock SecurityLock { get; set; }

		public string Name { get; set; }
	}
}

namespace PrineVio.NFC.Droid.BO.Retail
{
	using Newtonsoft.Json;
	using PrineVio.NFC.Droid.BO.Enums;

	/// <summary>
	/// Container with its attached security lock.
	/// </summary>
	public class Container
	{
		public string Id { get; set; }

		public SecurityLock SecurityLock { get; set; }

		public string Name { get; set; }

		public Sensor Sensor { get; set; }

		/// <summary>
		/// The SLId of the container's lock, which its Id holds.
		/// </summary>
		[JsonIgnore]
		public uint SLId => uint.Parse(this.SecurityLock.Id);

		[JsonIgnore]
		public bool IsPrepared => this.SecurityLock.Prepared;

		[JsonIgnore]
		public bool IsReady => this.SecurityLock.Ready;

		[JsonIgnore]
		public bool IsReturned => this.SecurityLock.Returned;
	}
}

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
		/// The SLId of the container's lock, which its Id holds; 0 for a container without a lock.
		/// </summary>
		[JsonIgnore]
		public uint SLId => uint.TryParse(this.SecurityLock?.Id, out uint slId) ? slId : 0;

		[JsonIgnore]
		public bool IsPrepared => this.SecurityLock?.Prepared == true;

		[JsonIgnore]
		public bool IsReady => this.SecurityLock?.Ready == true;

		[JsonIgnore]
		public bool IsReturned => this.SecurityLock?.Returned == true;
	}
}

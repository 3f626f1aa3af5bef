namespace PrineVio.NFC.Droid.RestApi.Clients.DalriTo
{
	/// <summary>
	/// Paths of the service, relative to the base address that RestApiHelper sets, and the
	/// handheld's credentials (placeholders, which the service is told when it is set up).
	/// </summary>
	public static class Constants
	{
		public const string UserName = "handheld";
		public const string Password = "change-me";

		public const string BaseUrl = "api/";
		public const string ApiUrl = "api/";
		public const string LoginUrl = "account/login";
		public const string ShipmentUrl = "shipment";
		public const string PutShipmentTransferredState = "shipment/transferred";
		public const string PutReadyForCenterState = "shipment/readyforcenter";
		public const string PosContainerUrl = "api/poscontainer/";
	}
}

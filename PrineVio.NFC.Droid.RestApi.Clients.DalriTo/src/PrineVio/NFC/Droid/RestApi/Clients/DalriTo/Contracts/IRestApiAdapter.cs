/*
 * Defines the shipment operations the app needs from the remote retail service.
 */
using PrineVio.NFC.Droid.BO.Retail;

namespace PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Contracts
{
	public interface IRestApiAdapter
	{
		string Login();
		bool PrepareShipment(Shipment shipment);
	}
}

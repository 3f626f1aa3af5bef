/*
 * Abstracts the HTTP transport: each call takes a URI, a JSON body and an optional API token, and
 * returns a status-and-content response.
 */
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Models;

namespace PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Contracts
{
	public interface ITarget
	{
		RestApiTargetResponse Post(string uri, string jsonRequest, string apiToken = null);
		RestApiTargetResponse Get(string uri, string jsonRequest, string apiToken = null);
	}
}

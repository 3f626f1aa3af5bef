/*
 * Talks to a remote shipment service through an ITarget, authenticating with an API token kept
 * encrypted in a file at a caller-supplied path. Each public operation first gets the token from
 * that file, logging in and storing a new token when the file is missing or empty. It then sends
 * the request, and on a 401 it logs in again and repeats the call once. The shipment-state methods
 * retry only for the InvalidToken or TokenExpired error codes and rethrow failures as a generic
 * exception. GetShipment and GetContainer retry on any 401, log errors and return null.
 */
using BRIDALIA.Loggers;
using PrineVio.NFC.Droid.BO.Retail;
using PrineVio.NFC.Droid.BO.Retail.RequestModels;
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Contracts;
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;

namespace PrineVio.NFC.Droid.RestApi.Clients.DalriTo
{
	public class DalriToRestApiAdapter : IRestApiAdapter
	{
		/// <summary>
		/// Every HTTP request, including login, goes through this transport.
		/// </summary>
		private readonly ITarget _restApiSource;
		/// <summary>
		/// Holds the encrypted token file; ReadToken reads it and WriteToken overwrites it after
		/// each fresh login, so the token outlives this instance.
		/// </summary>
		private readonly string _apiTokenPath;

		public DalriToRestApiAdapter(ITarget restApiSource, string apiTokenPath)
		{
			this._restApiSource = restApiSource;
			this._apiTokenPath = apiTokenPath;
		}

		/// <summary>
		/// The login response body must be a JSON string literal, so deserializing it as string
		/// yields the bare token. The token is not stored here; RefreshApiToken does that.
		/// Transport or parse errors propagate to the caller.
		/// </summary>
		public string Login()
		{
			string result = null;
			var credentials = new LoginModel()
			{
				Username = Constants.UserName,
				Password = Constants.Password
			};
			try
			{
				var response = this._restApiSource.Post($"{Constants.BaseUrl}{Constants.LoginUrl}", JsonConvert.SerializeObject(credentials));
				result = JsonConvert.DeserializeObject<string>(response.Content);
			}
			catch (Exception e) { throw e; }  

			return result;
		}

		public bool PrepareShipment(Shipment shipment)
		{
			bool result = false;
			// The token is fetched outside the try, so a failure to read or obtain it propagates
			// unchanged instead of being wrapped.
			string token = this.GetApiToken();
			try
			{
				RestApiTargetResponse response = this.PostShipment(shipment, token);
				// Only the error codes InvalidToken and TokenExpired in a 401 body trigger a new login
				// and a single retry; any other 401 falls through and yields false.
				if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
				{
					//Fehlerbehandlung
					var responseMessage = JsonConvert.DeserializeObject<DalriToErrorResponseMessage>(response.Content);
					//Token resetten
					if (responseMessage.Data.ErrorCode == ErrorCode.InvalidToken || responseMessage.Data.ErrorCode == ErrorCode.TokenExpired)
					{
						// The retried response replaces the first one and alone decides the
						// result; a second 401 is not retried again.
						response = this.PostShipment(shipment, this.RefreshApiToken());
					}
				}
				// Any non-success status gives false, for example a 404 or a repeated 401.
				result = response.IsSuccessStatusCode;
			}
			catch (Exception exc)
			{
				// The real exception survives only in the log; the caller receives a generic
				// message.
				ApplicationLogger.LogError("PrepareShipment", exc);
				throw new Exception("Kommunikation mit jtl fehlgeschlagen!");
			}
			return result;
		}

		/// <summary>
		/// Follows the same token and retry flow as PrepareShipment, but posts to the
		/// PutShipmentTransferredState endpoint.
		/// </summary>
		public bool ReadyForShipping(Shipment shipment)
		{
			bool result = false;
			string token = this.GetApiToken();
			try
			{
				RestApiTargetResponse response = this.PostReadyForShippingState(shipment, token);
				if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
				{
					//Fehlerbehandlung
					var responseMessage = JsonConvert.DeserializeObject<DalriToErrorResponseMessage>(response.Content);
					//Token resetten
					if (responseMessage.Data.ErrorCode == ErrorCode.InvalidToken || responseMessage.Data.ErrorCode == ErrorCode.TokenExpired)
					{
						response = this.PostReadyForShippingState(shipment, this.RefreshApiToken());
					}
				}
				result = response.IsSuccessStatusCode;
			}
			catch (Exception exc)
			{
				ApplicationLogger.LogError("PrepareShipment", exc);
				throw new Exception("Kommunikation mit jtl fehlgeschlagen!");
			}
			return result;
		}

		/// <summary>
		/// Follows the same flow again, posting to the PutReadyForCenterState endpoint.
		/// </summary>
		public bool ReturnShipment(Shipment shipment)
		{
			bool result = false;
			string token = this.GetApiToken();
			try
			{
				RestApiTargetResponse response = this.PostReturnShipmentState(shipment, token);
				if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
				{
					//Fehlerbehandlung
					var responseMessage = JsonConvert.DeserializeObject<DalriToErrorResponseMessage>(response.Content);
					//Token resetten
					if (responseMessage.Data.ErrorCode == ErrorCode.InvalidToken || responseMessage.Data.ErrorCode == ErrorCode.TokenExpired)
					{
						response = this.PostReturnShipmentState(shipment, this.RefreshApiToken());
					}
				}
				result = response.IsSuccessStatusCode;
			}
			catch (Exception exc)
			{
				ApplicationLogger.LogError("PrepareShipment", exc);
				throw new Exception("Kommunikation mit jtl fehlgeschlagen!");
			}
			return result;
		}


		/// <summary>
		/// Unlike the state methods, this retries on any 401 without reading the error body. Errors
		/// are logged and swallowed, so null means either a failure or a null body.
		/// </summary>
		public Shipment GetShipment(string id)
		{
			Shipment result = null;
			string token = this.GetApiToken();
			try
			{
				RestApiTargetResponse response = this.GetShipmentById(id, token);
				if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
				{
					response = this.GetShipmentById(id, this.RefreshApiToken());
				}
				result = JsonConvert.DeserializeObject<Shipment>(response.Content);
			}
			catch (Exception exc)
			{
				ApplicationLogger.LogError("PrepareShipment", exc);
			}
			return result;
		}


		/// <summary>
		/// On success this returns the body unparsed. It returns null on a non-success status or on
		/// any exception.
		/// </summary>
		public string GetContainer(string slId)
		{
			string result = null;
			string token = this.GetApiToken();
			try
			{
				RestApiTargetResponse response = this.GetPosContainerBySlId(slId, token);
				if(response != null && response.StatusCode == HttpStatusCode.Unauthorized)
				{
					response = this.GetPosContainerBySlId(slId, this.RefreshApiToken());
				}
				// Raw body is returned unparsed when the service answers with success; null otherwise.
				result =  response.IsSuccessStatusCode ? response.Content : null;
			}
			catch (Exception exc)
			{
				ApplicationLogger.LogError("PrepareShipment", exc);
			}
			return result;
		}

		private RestApiTargetResponse GetPosContainerBySlId(string slId,string token)
		{
			// The slId is appended straight to the URL, and no request body is sent.
			return this._restApiSource.Get($"{Constants.PosContainerUrl}{slId}", null, token);
		}

		private RestApiTargetResponse PostShipment(Shipment shipment, string token)
		{
			// The shipment is serialized twice, once into JsonData and again with the whole
			// message. The payload therefore carries the shipment as an embedded JSON string, not
			// as a nested object.
			var dalriToRequestMessage = new DalriToRequestMessage()
			{
				JsonData = JsonConvert.SerializeObject(shipment),
				Type = RequestDataType.Shipment
			};

			return this._restApiSource.Post($"{Constants.BaseUrl}{Constants.ShipmentUrl}", JsonConvert.SerializeObject(dalriToRequestMessage), token);
		}

		private RestApiTargetResponse PostReadyForShippingState(Shipment shipment, string token)
		{
			var dalriToRequestMessage = new DalriToRequestMessage()
			{
				JsonData = JsonConvert.SerializeObject(shipment),
				Type = RequestDataType.Shipment
			};

			return this._restApiSource.Post($"{Constants.BaseUrl}{Constants.PutShipmentTransferredState}", JsonConvert.SerializeObject(dalriToRequestMessage), token);
		}

		private RestApiTargetResponse PostReturnShipmentState(Shipment shipment, string token)
		{
			var dalriToRequestMessage = new DalriToRequestMessage()
			{
				JsonData = JsonConvert.SerializeObject(shipment),
				Type = RequestDataType.Shipment
			};

			return this._restApiSource.Post($"{Constants.BaseUrl}{Constants.PutReadyForCenterState}", JsonConvert.SerializeObject(dalriToRequestMessage), token);
		}

		private RestApiTargetResponse GetShipmentById(string id, string token)
		{
			// The id appears both in the path and as the request body argument.
			return this._restApiSource.Get($"{Constants.ApiUrl}{Constants.ShipmentUrl}/{id}", id, token);
		}

		/// <summary>
		/// Persisting the new token lets later GetApiToken calls reuse it without logging in. Write
		/// failures propagate to the caller.
		/// </summary>
		private string RefreshApiToken()
		{
			var token = this.Login();
			this.WriteToken(token);

			return token;
		}

		/// <summary>
		/// NUL characters are trimmed from both ends of the decrypted text, so "abc\0\0" becomes
		/// "abc". A missing or empty token triggers a fresh login.
		/// </summary>
		private string GetApiToken()
		{
			try
			{
				var token = this.ReadToken();
				
				if (!string.IsNullOrEmpty(token))
				{
					return token.Trim('\0');
				}
				return this.RefreshApiToken();
			}
			catch (Exception exc)
			{
				ApplicationLogger.LogError("GetApiToken", exc);
				throw exc;
			}
		}

		private string ReadToken()
		{
			// An absent file leaves this empty, which GetApiToken treats as having no token.
			string result = string.Empty;

			try
			{
				if (System.IO.File.Exists(_apiTokenPath))
				{
					result = AesHelpers.DecryptString(System.IO.File.ReadAllText(_apiTokenPath));
				}
				return result;
			}
			catch (Exception exc)
			{
				ApplicationLogger.LogError("ReadToken", exc);
				throw exc;
			}
		}

		private void WriteToken(string token)
		{
			try
			{
				var value = AesHelpers.EncryptString(token);

				if (!System.IO.File.Exists(_apiTokenPath))
				{
					System.IO.File.Delete(_apiTokenPath);
				}

				// File.Create truncates any existing file, so the new token fully replaces the old
				// one.
				using (System.IO.FileStream fs = System.IO.File.Create(_apiTokenPath))
				{
					// Add some information to the file.
					Byte[] info = new UTF8Encoding(true).GetBytes(value);
					fs.Write(info, 0, info.Length);
				}

			}
			catch (Exception exc)
			{
				ApplicationLogger.LogError("WriteToken", exc);
				throw exc;
			}
		}
	}
}

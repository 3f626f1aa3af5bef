// Stand-in for the DalriTo REST service, which can't be had here: it logs in, hands out tokens,
// keeps the shipments posted to it and answers for them, on http://127.0.0.1:{port}/ only.
// PUT requests on the same listener go to the log server stand-in (LogServerStandIn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using PrineVio.NFC.Droid.BO.Retail;
using PrineVio.NFC.Droid.BO.Retail.RequestModels;
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo;

namespace PrineVio.StandIn.Servers
{
	/// <summary>
	/// One shipment post the stand-in received: Step is the Constants path it was posted to
	/// (Constants.ShipmentUrl, Constants.PutShipmentTransferredState or Constants.PutReadyForCenterState).
	/// </summary>
	public sealed class ShipmentPost
	{
		public ShipmentPost(string step, Shipment shipment)
		{
			this.Step = step;
			this.Shipment = shipment;
		}

		public string Step { get; }

		public Shipment Shipment { get; }
	}

	public sealed class DalriToStandIn : IDisposable
	{
		private readonly object _lock = new object();
		private readonly HashSet<string> _tokens = new HashSet<string>();
		private readonly Dictionary<string, Shipment> _shipments = new Dictionary<string, Shipment>();
		private readonly List<ShipmentPost> _posts = new List<ShipmentPost>();
		private HttpListener _listener;
		private string _userName;
		private string _password;
		private bool _ownsLogFolder;

		/// <summary>
		/// Raised after each request with its method, path and status code.
		/// </summary>
		public event Action<string, string, int> RequestHandled;

		public int Port { get; private set; }

		/// <summary>
		/// The log server stand-in that receives the PUT requests; set by Start.
		/// </summary>
		public LogServerStandIn Logs { get; private set; }

		/// <summary>
		/// Every shipment post received so far, oldest first.
		/// </summary>
		public IReadOnlyList<ShipmentPost> Posts
		{
			get { lock (this._lock) { return this._posts.ToArray(); } }
		}

		/// <summary>
		/// Starts listening on http://127.0.0.1:{port}/. Null credentials count as empty. The
		/// shipments file, when given, holds a JSON array of Shipment objects. Log uploads are stored
		/// in logFolder, or, when it is null, in a new folder under the temp folder that Dispose deletes.
		/// </summary>
		public void Start(int port, string userName, string password, string shipmentsFile = null, string logFolder = null)
		{
			this._userName = userName ?? string.Empty;
			this._password = password ?? string.Empty;
			if (shipmentsFile != null)
			{
				foreach (Shipment shipment in JsonConvert.DeserializeObject<List<Shipment>>(File.ReadAllText(shipmentsFile)))
				{
					this.AddShipment(shipment);
				}
			}
			this._ownsLogFolder = logFolder == null;
			this.Logs = new LogServerStandIn(logFolder ?? Path.Combine(Path.GetTempPath(), "PrineVio.StandIn.Logs-" + Guid.NewGuid().ToString("N")));

			this.Port = port;
			this._listener = new HttpListener();
			this._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			this._listener.Start();
			new Thread(this.Run) { IsBackground = true, Name = "DalriToStandIn" }.Start();
		}

		/// <summary>
		/// Holds the shipment under its Id, replacing one held before.
		/// </summary>
		public void AddShipment(Shipment shipment)
		{
			lock (this._lock)
			{
				this._shipments[shipment.Id] = shipment;
			}
		}

		/// <summary>
		/// The held shipment with this Id, or null.
		/// </summary>
		public Shipment GetShipment(string id)
		{
			lock (this._lock)
			{
				Shipment shipment;
				return this._shipments.TryGetValue(id, out shipment) ? shipment : null;
			}
		}

		public void Dispose()
		{
			if (this._listener != null)
			{
				this._listener.Close();
			}
			if (this._ownsLogFolder && Directory.Exists(this.Logs.Folder))
			{
				Directory.Delete(this.Logs.Folder, true);
			}
		}

		private void Run()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = this._listener.GetContext();
				}
				catch (Exception)
				{
					// The listener was closed.
					return;
				}

				string method = context.Request.HttpMethod;
				string requestPath = context.Request.Url.AbsolutePath;
				int status;
				string body;
				string contentType;
				try
				{
					(status, body, contentType) = this.Handle(context.Request);
				}
				catch (JsonException)
				{
					(status, body, contentType) = (400, null, null);
				}
				catch (Exception exc)
				{
					(status, body, contentType) = (500, exc.Message, "text/plain; charset=utf-8");
				}

				try
				{
					context.Response.StatusCode = status;
					if (body != null)
					{
						byte[] bytes = Encoding.UTF8.GetBytes(body);
						context.Response.ContentType = contentType;
						context.Response.ContentLength64 = bytes.Length;
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					}
					context.Response.Close();
				}
				catch (Exception)
				{
					// The client went away.
				}
				this.RequestHandled?.Invoke(method, requestPath, status);
			}
		}

		private (int, string, string) Handle(HttpListenerRequest request)
		{
			if (request.HttpMethod == "PUT")
			{
				return (this.Logs.Store(request), null, null);
			}

			string path = RoutePath(request.Url.AbsolutePath);
			bool post = request.HttpMethod == "POST";
			bool get = request.HttpMethod == "GET";

			if (post && path == Constants.BaseUrl + Constants.LoginUrl)
			{
				return this.Login(ReadBody(request));
			}

			string step = null;
			if (post && path == Constants.BaseUrl + Constants.ShipmentUrl)
			{
				step = Constants.ShipmentUrl;
			}
			else if (post && path == Constants.BaseUrl + Constants.PutShipmentTransferredState)
			{
				step = Constants.PutShipmentTransferredState;
			}
			else if (post && path == Constants.BaseUrl + Constants.PutReadyForCenterState)
			{
				step = Constants.PutReadyForCenterState;
			}

			string shipmentId = get ? Rest(path, Constants.ApiUrl + Constants.ShipmentUrl + "/") : null;
			string slId = get ? Rest(path, Constants.PosContainerUrl) : null;

			if (step == null && shipmentId == null && slId == null)
			{
				return (404, null, null);
			}
			if (!this.IsAuthorized(request))
			{
				var error = new ResponseMessage() { ErrorCode = ErrorCode.InvalidToken };
				// Only Message is sent; DalriToErrorResponseMessage.Data is parsed from it.
				return (401, JsonConvert.SerializeObject(new { Message = JsonConvert.SerializeObject(error) }), "application/json; charset=utf-8");
			}

			if (step != null)
			{
				return this.PostShipment(step, ReadBody(request));
			}
			if (shipmentId != null)
			{
				Shipment shipment = this.GetShipment(shipmentId);
				return shipment == null
					? (404, null, null)
					: (200, JsonConvert.SerializeObject(shipment), "application/json; charset=utf-8");
			}
			string name = this.ContainerName(slId);
			return name == null
				? (404, null, null)
				: (200, name, "text/plain; charset=utf-8");
		}

		private (int, string, string) Login(string body)
		{
			var login = JsonConvert.DeserializeObject<LoginModel>(body);
			if (login == null
				|| (login.Username ?? string.Empty) != this._userName
				|| (login.Password ?? string.Empty) != this._password)
			{
				return (401, null, null);
			}

			string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
			lock (this._lock)
			{
				this._tokens.Add(token);
			}
			// The client reads the token as a JSON string.
			return (200, JsonConvert.SerializeObject(token), "application/json; charset=utf-8");
		}

		private (int, string, string) PostShipment(string step, string body)
		{
			var message = JsonConvert.DeserializeObject<DalriToRequestMessage>(body);
			Shipment shipment = message == null || message.JsonData == null
				? null
				: JsonConvert.DeserializeObject<Shipment>(message.JsonData);
			if (shipment == null || shipment.Id == null)
			{
				return (400, null, null);
			}

			lock (this._lock)
			{
				this._shipments[shipment.Id] = shipment;
				this._posts.Add(new ShipmentPost(step, shipment));
			}
			return (200, null, null);
		}

		private string ContainerName(string slId)
		{
			lock (this._lock)
			{
				foreach (Shipment shipment in this._shipments.Values)
				{
					foreach (Container container in shipment.Containers)
					{
						if (container != null && container.SecurityLock != null && container.SecurityLock.Id == slId)
						{
							return container.Name ?? string.Empty;
						}
					}
				}
			}
			return null;
		}

		private bool IsAuthorized(HttpListenerRequest request)
		{
			const string bearer = "Bearer ";
			string header = request.Headers["Authorization"];
			if (header == null || !header.StartsWith(bearer, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			lock (this._lock)
			{
				return this._tokens.Contains(header.Substring(bearer.Length).Trim());
			}
		}

		/// <summary>
		/// The request path from the Constants' "api/" prefix on: the client puts one app-mode
		/// segment in front of it when its partner key is set.
		/// </summary>
		private static string RoutePath(string absolutePath)
		{
			string path = absolutePath.TrimStart('/');
			if (!path.StartsWith(Constants.BaseUrl, StringComparison.Ordinal))
			{
				int slash = path.IndexOf('/');
				path = slash < 0 ? string.Empty : path.Substring(slash + 1);
			}
			return path;
		}

		/// <summary>
		/// The single, unescaped path segment after prefix, or null when path doesn't have one.
		/// </summary>
		private static string Rest(string path, string prefix)
		{
			if (!path.StartsWith(prefix, StringComparison.Ordinal))
			{
				return null;
			}
			string rest = path.Substring(prefix.Length);
			return rest.Length == 0 || rest.Contains('/') ? null : Uri.UnescapeDataString(rest);
		}

		private static string ReadBody(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}
	}
}

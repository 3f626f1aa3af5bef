// Stand-in for the DalriTo REST service and the log server, which can't be had here: runs both on
// http://127.0.0.1:{port}/ until Ctrl+C or SIGTERM and prints one line per request.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PrineVio.StandIn.Servers
{
	/// <summary>
	/// Reads the arguments as flag and value pairs. An unknown flag, a flag with no value, or a
	/// port outside 1 to 65535 prints the usage and returns 2. Otherwise it serves until SIGINT or
	/// SIGTERM.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string userName = null;
			string password = null;
			string shipmentsFile = null;
			string logFolder = null;
			for (int i = 0; i < args.Length; i += 2)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (value == null ? null : args[i])
				{
					case "--port": int.TryParse(value, out port); break;
					case "--user": userName = value; break;
					case "--password": password = value; break;
					case "--shipments": shipmentsFile = value; break;
					case "--logs": logFolder = value; break;
					default: port = 0; i = args.Length; break;
				}
			}
			if (port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: PrineVio.StandIn.Servers --port <port> [--user <name>] [--password <password>] [--shipments <file.json>] [--logs <folder>]");
				Console.Error.WriteLine("without --logs, log uploads go to a temp folder that is removed at exit");
				return 2;
			}

			using (var server = new DalriToStandIn())
			using (var stop = new ManualResetEventSlim())
			{
				server.RequestHandled += (method, path, status) => Console.WriteLine(method + " " + path + " " + status);
				server.Start(port, userName, password, shipmentsFile, logFolder);
				Console.WriteLine("listening on http://127.0.0.1:" + port + "/, log uploads go to " + server.Logs.Folder);

				Action<PosixSignalContext> onSignal = context =>
				{
					context.Cancel = true;
					stop.Set();
				};
				using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
				using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
				{
					stop.Wait();
				}
			}
			return 0;
		}
	}
}

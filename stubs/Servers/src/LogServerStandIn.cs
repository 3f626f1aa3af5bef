// Stand-in for the log server, which can't be had here: LogService uploads each zipped log file
// with an HTTP PUT carrying the headers FileName and SerialNo; this stores the body as a file
// named by FileName in its folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace PrineVio.StandIn.Servers
{
	/// <summary>
	/// One upload the log server stand-in stored.
	/// </summary>
	public sealed class LogUpload
	{
		public LogUpload(string fileName, string serialNo, string filePath)
		{
			this.FileName = fileName;
			this.SerialNo = serialNo;
			this.FilePath = filePath;
		}

		public string FileName { get; }

		public string SerialNo { get; }

		/// <summary>
		/// Full path of the stored file.
		/// </summary>
		public string FilePath { get; }
	}

	public sealed class LogServerStandIn
	{
		private readonly object _lock = new object();
		private readonly List<LogUpload> _uploads = new List<LogUpload>();

		public LogServerStandIn(string folder)
		{
			this.Folder = Path.GetFullPath(folder);
			Directory.CreateDirectory(this.Folder);
		}

		public string Folder { get; }

		/// <summary>
		/// Every upload stored so far, oldest first; a later upload of the same name overwrites the file.
		/// </summary>
		public IReadOnlyList<LogUpload> Uploads
		{
			get { lock (this._lock) { return this._uploads.ToArray(); } }
		}

		/// <summary>
		/// Stores the body of a PUT request and returns the status code to answer with.
		/// </summary>
		internal int Store(HttpListenerRequest request)
		{
			// File name only: any path part, with either separator, is dropped.
			string fileName = Path.GetFileName((request.Headers["FileName"] ?? string.Empty).Replace('\\', '/'));
			if (fileName.Length == 0 || fileName == "." || fileName == "..")
			{
				return 400;
			}

			string filePath = Path.Combine(this.Folder, fileName);
			lock (this._lock)
			{
				using (FileStream file = File.Create(filePath))
				{
					request.InputStream.CopyTo(file);
				}
				this._uploads.Add(new LogUpload(fileName, request.Headers["SerialNo"], filePath));
			}
			return 200;
		}
	}
}

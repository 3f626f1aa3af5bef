using Android.App;
using Android.Content;
using Android.OS;
using PrineVio.NFC.Droid.App.Helpers;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace PrineVio.NFC.Droid.App.Services
{
    /// <summary>
    /// Provides a service, which uploads log files regularly in the background
    /// </summary>
    [Service]
    public class LogService : Service
    {
        /// <summary>
        /// True, when the service is running and periodically uploading files
        /// </summary>
        private bool m_IsRunning;

        /// <summary>
        /// handler, which is used to run the upload loop
        /// </summary>
        private Handler m_Handler;
        /// <summary>
        /// The runnable, which is executed at the end of loop cycle for the upload of log files
        /// </summary>
        private Action m_HandlerAction;

        private String m_LogFolder;
        private String m_LogFilePrefix;
        private String m_LogServerUrl = Constants.LogServerUrl;

        public LogService()
        {

        }



        /// <summary>
        /// gets the current log file name, which is used for the current date
        /// </summary>
        private String LogFileName
        {
            // Yields yyyy-MM-dd from local time, e.g. 2024-03-04; the year is not padded.
            get => String.Format("{0}-{1}-{2}"
                , DateTime.Now.Year, DateTime.Now.Month.ToString("00"), DateTime.Now.Day.ToString("00"));
        }

        public override void OnCreate()
        {
            base.OnCreate();
            m_Handler = new Handler();
            m_HandlerAction = DoLogFileUploadHandler;
        }

        /// <summary>
        /// Search for folders, which match the log file specification and upload the files
        /// </summary>
        /// <returns>true, when upload was successful and false otherwise</returns>
        public Boolean UploadLogFiles()
        {
            var ret = true;
            try
            {
                if(!Directory.Exists(m_LogFolder))
                {
                    // A missing folder counts as success because there is nothing to upload.
                    return true;
                }

                String currentFile = Path.Combine(m_LogFolder, m_LogFilePrefix + LogFileName);

                var fileNames = GetFiles();
                ret = UploadFiles(fileNames, currentFile, m_LogServerUrl);
            }
            catch (Exception)
            {
                // Any exception from listing or zipping ends the whole cycle as failed; the loop
                // still reschedules.
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// get the names of log files, which should be uploaded
        /// </summary>
        /// <returns></returns>
        private String[] GetFiles()
        {
            // Only .txt files are candidates, so the zips created beside them are never zipped
            // again.
            String[] logFiles = Directory.GetFiles(m_LogFolder, "*.txt");
            if( logFiles == null)
            {
                return null;
            }
            var filteredFiles = logFiles.Where(p => IsFileMatch(p));
            if( filteredFiles == null)
            {
                return null;
            }
            return filteredFiles.ToArray();
        }

        /// <summary>
        /// Uploads the given files
        /// </summary>
        /// <param name="fileNames">array of all files to upload</param>
        /// <param name="currentlyLogedFileName">file name, which is currently in use, so it won't be deleted</param>
        /// <param name="serverUrl">url to the server, which accepts the upload</param>
        /// <returns>true, when upload was successful and false otherwise</returns>
        private Boolean UploadFiles(String[] fileNames, String currentlyLogedFileName, String serverUrl)
        {
            var ret = true;
            foreach (var currentLogFile in fileNames)
            {
                // create zip archive from log file
                var zipFile = CreateZipFromFile(currentLogFile);


                // do the upload; one failed upload makes the whole result false
                var uploaded = UploadFile(zipFile, serverUrl);
                ret = ret && uploaded;
                if (uploaded)
                {
                    // The zip is deleted only after a successful upload, so a failed upload leaves
                    // the zip in the log folder until the next zip of that file replaces it.
                    File.Delete(zipFile);
                    // delete file, when it is no recently build log file
                    if (String.IsNullOrEmpty(currentlyLogedFileName) || !Path.GetFileNameWithoutExtension(currentLogFile).EndsWith(LogFileName))
                    {
                        File.Delete(currentLogFile);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Creates a zip file for the given file name
        /// </summary>
        /// <param name="currentLogFile"></param>
        /// <returns>complete path to new zip file</returns>
        private String CreateZipFromFile(String currentLogFile)
        {
            String zipFile = Path.Combine(Path.GetDirectoryName(currentLogFile), Path.GetFileNameWithoutExtension(currentLogFile) + ".zip");
            // A zip left by an earlier failed cycle is removed so the new archive is not mixed
            // with old content.
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }

            using (System.IO.FileStream fsOut = System.IO.File.Create(zipFile))
            using (ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fsOut))
            using (StreamWriter writer = new System.IO.StreamWriter(zipStream))
            {
                var logContent = File.ReadAllText(currentLogFile);
                zipStream.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.GetFileName(currentLogFile)));
                writer.Write(logContent);
                writer.Flush();
            }
            return zipFile;
        }

        /// <summary>
        /// do the upload of the given file
        /// </summary>
        /// <param name="fileName">complete path to file, which should be uploaded</param>
        /// <param name="url">url, where the file should be uploaded to</param>
        /// <returns>true, when upload was successful and false otherwise</returns>
        public Boolean UploadFile(String fileName, String url)
        {
            Boolean ok = false;
            try
            {
                Byte[] zippedFile = File.ReadAllBytes(fileName);
                using var httpClient = new HttpClient();
                var zippedContent = new ByteArrayContent(zippedFile, 0, zippedFile.Length);
                httpClient.DefaultRequestHeaders.Add("FileName", Path.GetFileName(fileName) ?? string.Empty);
                httpClient.DefaultRequestHeaders.Add("SerialNo", Build.Serial);
                var response = httpClient.PutAsync(url, zippedContent);

                // Blocks on the request; any non-success status throws and lands in the catch, so
                // the files are kept for the next cycle.
                response.Result.EnsureSuccessStatusCode();
                ok = true;
            }
            catch (Exception)
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// matches the parameter to the prefix of log files
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private Boolean IsFileMatch(String file)
        {
            // The file name, not the folder, must start with the prefix.
            return Path.GetFileName(file).StartsWith(m_LogFilePrefix);
        }



        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The folder and prefix are read again on every start command, so a later intent
            // changes what the running loop uploads.
            // Android restarts a killed sticky service with no intent; it then has no folder.
            m_LogFolder = intent?.GetStringExtra(Constants.IntentLogLocation);
            m_LogFilePrefix = intent?.GetStringExtra(Constants.IntentFilePrefix);
            if (!m_IsRunning)
            {
                DoNotSleepAndroidAsync();
                // The first upload runs five seconds after start; the flag keeps repeated start
                // commands from posting a second loop.
                m_Handler.PostDelayed(m_HandlerAction, 5000);
                m_IsRunning = true;
            }

            // Sticky asks Android to recreate the service after it is killed.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            m_IsRunning = false;

            base.OnDestroy();
        }

        private void DoNotSleepAndroidAsync()
        {
        }

        private void DoLogFileUploadHandler()
        {
            // OnDestroy clears this flag, so a callback already posted still runs once but neither
            // uploads nor posts the next cycle.
            if( m_IsRunning)
            {
                // The handler runs on the main looper, so the upload goes to a worker thread.
                System.Threading.Tasks.Task.Run(() =>
                {
                    UploadLogFiles();
                    // 900000 ms is fifteen minutes; the next run is only scheduled after the current
                    // upload finishes, so cycles never overlap.
                    m_Handler.PostDelayed(m_HandlerAction, 900000);
                });
            }
        }
    }
}

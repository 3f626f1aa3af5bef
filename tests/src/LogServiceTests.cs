/*
 * Checks LogService as Android starts it, with a log folder and a file prefix. The service must
 * zip each log file with that prefix, upload it to a local log server, and delete the uploaded
 * files from earlier days while keeping today's file. Each run uses a freshly named folder, so
 * leftovers from earlier runs give nothing extra to upload. The server saves what it receives in a
 * subfolder, and Directory.GetFiles without a search option does not look inside it. A second test
 * starts the service the way Android recreates a sticky service, with no intent.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using PrineVio.NFC.Droid.App.Helpers;
using PrineVio.NFC.Droid.App.Services;
using PrineVio.StandIn.Servers;
using Xunit;
using static PrineVio.NFC.Tests.Host;

namespace PrineVio.NFC.Tests
{
    /// <summary>
    /// LogService as Android starts it, uploading to the log server stand-in on 127.0.0.1.
    /// </summary>
    public class LogServiceTests
    {
        [Fact]
        public void TheLogServiceUploadsTheZippedLogFilesAndDeletesTheUploadedOldOnes()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Storage, "logs-" + Guid.NewGuid().ToString("N"))).FullName;
            // The name is built from the current date so this file counts as today's log.
            var today = Path.Combine(folder, "TestLog" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            var old = Path.Combine(folder, "TestLog2026-01-02.txt");
            // A file with another prefix, which the service must leave in place.
            var other = Path.Combine(folder, "Other2026-01-02.txt");
            File.WriteAllText(today, "today");
            File.WriteAllText(old, "an old day");
            File.WriteAllText(other, "not a log of this logger");
            using var server = new DalriToStandIn();
            server.Start(LogServerPort, "user", "password", logFolder: Path.Combine(folder, "received"));

            var intent = new Intent(Application.Context, typeof(LogService)).PutExtra(Constants.IntentLogLocation, folder).PutExtra(Constants.IntentFilePrefix, "TestLog");
            // Stopping first makes the next call a fresh start carrying these extras, even if the
            // service is already running.
            Application.Context.StopService(intent);
            Application.Context.StartService(intent);

            // Polls for up to 30 seconds until everything is done: the old file deleted, no zip
            // left in the folder, and two uploads with the prefix.
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(old) && Directory.GetFiles(folder, "*.zip").Length == 0
                && server.Logs.Uploads.Count(u => u.FileName.StartsWith("TestLog")) == 2, TimeSpan.FromSeconds(30)));
            var uploads = server.Logs.Uploads.Where(u => u.FileName.StartsWith("TestLog")).ToList();
            Assert.Equal(new[] { "TestLog2026-01-02.zip", Path.GetFileNameWithoutExtension(today) + ".zip" }, uploads.Select(u => u.FileName).OrderBy(n => n));
            using (var zip = ZipFile.OpenRead(uploads.Single(u => u.FileName == "TestLog2026-01-02.zip").FilePath))
            using (var reader = new StreamReader(zip.Entries.Single().Open()))
            {
                Assert.Equal("an old day", reader.ReadToEnd());
            }
            // Today's log is uploaded but not deleted.
            Assert.True(File.Exists(today));
            Assert.True(File.Exists(other));
            Assert.Empty(Directory.GetFiles(folder, "*.zip"));
        }

        [Fact]
        public void TheLogServiceRecreatedByAndroidWithoutAnIntentStarts()
        {
            // Android recreates a sticky service that it killed and starts it with no intent
            var recreated = new LogService();
            recreated.OnCreate();

            // With a null intent and the Retry flag, the service must still start and ask to stay
            // sticky.
            Assert.Equal(StartCommandResult.Sticky, recreated.OnStartCommand(null, StartCommandFlags.Retry, 1));
            recreated.OnDestroy();
        }
    }
}

/*
 * Runs the app's MainActivity from the command line, one launch after another. Main groups the
 * arguments into launches: each .json file starts a new launch, and the tag files after it belong
 * to that launch. Run builds the activity from its intent file and drives OnCreate and then
 * OnResume. It then presents each tag in turn and waits for all the work that tag started,
 * printing new log errors, toasts, list rows and the activity's result. Each tag file is rewritten
 * with what the tag holds afterwards. The toast queue, the log file and the NFC adapter are shared
 * by all launches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Widget;
using BRIDALIA.Loggers;
using Newtonsoft.Json.Linq;
using PrineVio.NFC.Droid.App;

namespace PrineVio.NFC.Example
{
    /// <summary>
    /// The start: does Android's part for MainActivity on the Android stand-in. Each launch is an
    /// intent file followed by the tag files to present to it; the launches run one after the other
    /// in this process, as Android keeps the app's process between launches.
    ///   dotnet run --project example -- launch.intent.json lock.tag [more.tag] [next.intent.json ...] [--stay SECONDS]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Each inner list holds an intent file first and then that launch's tag files.
            var launches = new List<List<string>>();
            int stay = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--stay")
                {
                    // The next argument is taken as the seconds. If it is missing or not a number,
                    // Main throws (IndexOutOfRangeException or FormatException).
                    stay = int.Parse(args[++i]);
                }
                else if (args[i].EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    // A .json name in any letter case opens a new launch.
                    launches.Add(new List<string> { args[i] });
                }
                else if (launches.Count > 0)
                {
                    // Any other argument joins the latest launch, and any that come before the
                    // first .json are dropped. For example, "a.tag x.json b.tag --stay 5" gives
                    // one launch [x.json, b.tag] with stay 5, and a.tag is ignored.
                    launches[launches.Count - 1].Add(args[i]);
                }
            }
            if (launches.Count == 0)
            {
                Console.Error.WriteLine("usage: example INTENT.json [TAG ...] [INTENT.json [TAG ...] ...] [--stay SECONDS]");
                // Exit code 2 means no intent file was given. A normal run returns 0.
                return 2;
            }

            foreach (var launch in launches)
            {
                Run(launch[0], launch.Skip(1).ToList());
            }
            // With zero or a negative value the process exits right after the last launch.
            if (stay > 0)
            {
                Console.WriteLine($"staying {stay} s for the log upload");
                Thread.Sleep(TimeSpan.FromSeconds(stay));
            }
            return 0;
        }

        private static void Run(string intentFile, IList<string> tagFiles)
        {
            Console.WriteLine($"== launch {intentFile}");
            // A new activity is made for each launch, but the static state kept across launches
            // stays: the toast queue, the NFC adapter and started services.
            var activity = new MainActivity { Intent = ReadIntent(intentFile) };
            var instrumentation = new Instrumentation();
            // OnCreate gets a null bundle and then OnResume runs, in Android's order. DiscoverTag
            // below needs a reader callback to be registered by now. Without one it throws
            // InvalidOperationException, which the catch below does not handle.
            instrumentation.CallActivityOnCreate(activity, null);
            instrumentation.CallActivityOnResume(activity);
            PrintScreen(activity);
            // An activity that already finished during create or resume has its result printed
            // here. The tag loop then stops before the first tag.
            if (activity.IsFinishing)
            {
                PrintResult(activity);
            }

            foreach (var tagFile in tagFiles)
            {
                if (activity.IsFinishing)
                {
                    break;
                }
                Console.WriteLine($"-- tag {tagFile}");
                // The log's length before the tag is recorded so that only lines appended during
                // this tag's work are shown.
                var logged = LogLength();
                // The file's bytes become the payload of a single well-known record of type "T".
                // That message serves as the tag's memory.
                var tag = new Tag(new NdefMessage(new NdefRecord(NdefRecord.TnfWellKnown, new byte[] { (byte)'T' }, null, File.ReadAllBytes(tagFile))));
                try
                {
                    // Wait blocks until the callback and every async operation it started under
                    // the tag's context have ended. An exception that escaped faults the task, and
                    // Wait wraps it in an AggregateException.
                    NfcAdapter.GetDefaultAdapter(activity).DiscoverTag(tag).Wait();
                }
                catch (AggregateException ex)
                {
                    Console.WriteLine($"   the tag's work failed: {ex.InnerException.Message}");
                }
                PrintLoggedErrors(logged);
                PrintResult(activity);
                // The first record's payload goes back into the tag file. A message the app wrote
                // is therefore seen by later launches that use the same file, and an untouched tag
                // writes the same bytes back.
                File.WriteAllBytes(tagFile, tag.Message.GetRecords()[0].GetPayload());
            }

            if (!activity.IsFinishing)
            {
                Console.WriteLine("-- close button pressed");
                // A launch that leaves the activity open ends with the fab clicked, and whatever
                // result that leaves is printed.
                activity.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.fab).PerformClick();
                PrintResult(activity);
            }
        }

        /// <summary>
        /// The name is the log folder plus the prefix plus today's date as yyyy-MM-dd plus .txt. It
        /// is computed on each access, so a run that crosses midnight reads a new day's file.
        /// </summary>
        private static string LogFile => Path.Combine(ApplicationLogger.LogFolder, ApplicationLogger.LogPrefix + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");

        /// <summary>
        /// Returns 0 when no log exists yet, so reading then starts from the beginning.
        /// </summary>
        private static long LogLength() => File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;

        /// <summary>
        /// The errors that the app logged since the given length of its log, as logcat shows them.
        /// </summary>
        private static void PrintLoggedErrors(long from)
        {
            // FileShare.ReadWrite lets this open the log while the app's logger still has it open
            // for writing.
            using var log = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            log.Position = from;
            // Reads from the recorded position to the end and keeps only lines that contain
            // "[ERROR]". TrimEnd removes a '\r' left over from CRLF line endings.
            foreach (var line in new StreamReader(log).ReadToEnd().Split('\n').Where(l => l.Contains("[ERROR]")))
            {
                Console.WriteLine($"   logged: {line.TrimEnd()}");
            }
        }

        /// <summary>
        /// A JSON object of extras: a string, boolean or integer becomes that kind of extra, and
        /// {"base64": "..."} a byte array.
        /// </summary>
        private static Intent ReadIntent(string file)
        {
            var intent = new Intent();
            foreach (var extra in JObject.Parse(File.ReadAllText(file)).Properties())
            {
                // An integer must fit an int or the cast throws. Other token types fall to the
                // string case: a float gives its text and null gives a null string. For example,
                // {"n": 3, "k": {"base64": "AQI="}} gives an int extra and a byte array of two
                // bytes.
                switch (extra.Value.Type)
                {
                    case JTokenType.Boolean:
                        intent.PutExtra(extra.Name, (bool)extra.Value);
                        break;
                    case JTokenType.Integer:
                        intent.PutExtra(extra.Name, (int)extra.Value);
                        break;
                    case JTokenType.Object:
                        intent.PutExtra(extra.Name, Convert.FromBase64String((string)extra.Value["base64"]));
                        break;
                    default:
                        intent.PutExtra(extra.Name, (string)extra.Value);
                        break;
                }
            }
            return intent;
        }

        private static void PrintScreen(MainActivity activity)
        {
            var toolbar = activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            Console.WriteLine($"   title: {toolbar.Title}");
            Console.WriteLine($"   subtitle: {toolbar.Subtitle}");
            Console.WriteLine($"   toolbar colours: background {toolbar.BackgroundColor}, title #{toolbar.TitleTextColor:X8}; status bar {activity.Window.StatusBarColor}");
            Console.WriteLine($"   version line: {activity.FindViewById<TextView>(Resource.Id.version).Text}");
            PrintRows(activity);
        }

        private static void PrintRows(MainActivity activity)
        {
            var list = activity.FindViewById<ListView>(Resource.Id.containerListView);
            // A list with no adapter prints no rows. The count is read again on each pass.
            for (int i = 0; i < (list.Adapter?.Count ?? 0); i++)
            {
                // Passing a null convertView builds a new row view for each index.
                var row = list.Adapter.GetView(i, null, list);
                // The lamp reads "on" only when the drawable is the resource named redLedOn. A
                // missing drawable, or a bitmap whose ResourceName is null, reads "off".
                var lamp = row.FindViewById<ImageView>(Resource.Id.slStateView).Drawable?.ResourceName == "redLedOn" ? "on" : "off";
                Console.WriteLine($"   row: {row.FindViewById<TextView>(Resource.Id.slIdView).Text} (lamp {lamp})");
            }
        }

        private static void PrintResult(MainActivity activity)
        {
            // Drains every toast queued since the last print, so each toast is printed only once.
            while (UserDialogs.Toasts.TryDequeue(out var toast))
            {
                Console.WriteLine($"   toast: {toast.Message}");
            }
            PrintRows(activity);
            // No extra lines are printed when SetResult gave no data or when the data has no
            // extras, because Extras is null in both cases.
            var extras = activity.ResultData?.Extras;
            Console.WriteLine($"   result: {activity.ResultCode}");
            foreach (var key in extras?.KeySet() ?? new string[0])
            {
                Console.WriteLine($"   result extra {key}: {extras.Get(key)}");
            }
            Console.WriteLine(activity.IsFinishing ? "   activity finished" : "   activity waits for the next tag");
        }
    }
}

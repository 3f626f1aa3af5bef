using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Nfc;
using PrineVio.NFC.Droid.App;
using PrineVio.NFC.Droid.BO.Contracts;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.Comm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrineVio.NFC.Tests
{
    /// <summary>
    /// Plays Android's part for the tests: the device's storage, the app's environment, and the
    /// launch of MainActivity with an Intent; the tests begin behind the licence check.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// The ids of MainActivity's extras, as its log lines name them.
        /// </summary>
        public static class Extra
        {
            public const int Command = -1132513618, LockData = -1132514047, OwnerField = -1132514358, Seals = -1132514811, UserKey = -1132513740,
                DeviceKey = -1132513801, TransactionId = -1132514868, SharedField = -1132514933, ErpSystemId = -1132514724, State = -1132514334,
                Shipment = -1132513327, BaseUrl = -1132514614, PartnerKey = -1132513684, ToolbarTitle = -1132514076, BackgroundColor = -1132514387,
                ForegroundColor = -1132514234, AccentColor = -1132514293, Result = -1132513075;
        }

        public static readonly string Storage = Path.Combine(Path.GetTempPath(), "prinevio-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly int LogServerPort = FreePort();

        [ModuleInitializer]
        internal static void Start()
        {
            // the app is installed: its package (manifest, resources) is there before any launch
            RuntimeHelpers.RunClassConstructor(typeof(MainActivity).TypeHandle);
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Storage);
            Environment.SetEnvironmentVariable("PRINEVIO_LOG_SERVER_URL", $"http://127.0.0.1:{LogServerPort}/logs");
            var licence = new ActiveLicence();
            Communication.Init(licence);
            Nfc.Setup(licence);
        }

        public static string Key(int id) => StringResolver.Decode(id);

        public static Intent Intent(string command) => new Intent().PutExtra(Key(Extra.Command), command);

        public static MainActivity Launch(Intent intent)
        {
            var activity = new MainActivity { Intent = intent };
            var instrumentation = new Instrumentation();
            instrumentation.CallActivityOnCreate(activity, null);
            instrumentation.CallActivityOnResume(activity);
            return activity;
        }

        /// <summary>
        /// Presents a tag holding the payload to the activity and waits until its work has ended.
        /// </summary>
        public static Tag Present(byte[] payload)
        {
            var tag = NewTag(payload);
            Assert.True(NfcAdapter.GetDefaultAdapter(null).DiscoverTag(tag).Wait(TimeSpan.FromSeconds(60)));
            return tag;
        }

        /// <summary>
        /// A tag whose one NDEF record holds the payload.
        /// </summary>
        public static Tag NewTag(byte[] payload) => new Tag(new NdefMessage(new NdefRecord(NdefRecord.TnfWellKnown, new byte[] { (byte)'T' }, null, payload)));

        public static byte[] Payload(this Tag tag) => tag.Message.GetRecords()[0].GetPayload();

        public static string ResultJson(this Activity activity) => activity.ResultData?.GetStringExtra(Key(Extra.Result));

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private sealed class ActiveLicence : IRegistrationModule, IRegistrationModel
        {
            public string SystemId { get; set; }
            public string InstallationId { get; set; }
            public string HandheldUid { get; set; }
            public LicenseStatus Status { get; set; } = LicenseStatus.Active;
            public DateTime NextSync { get; set; } = DateTime.MaxValue;
            public string EncryptedData { get; set; }

            public IRegistrationModel CheckRegistration() => this;
        }
    }
}

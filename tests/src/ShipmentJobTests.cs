/*
 * Runs MainActivity's shipment commands against a local DalriTo service and checks the results.
 * Each test launches the activity with an intent that carries the serialized shipment, the
 * service's base URL and a partner key. It then presents simulated lock tags and checks three
 * things: the working mode written back into each tag, the LED drawable of each list row, and what
 * the service recorded. xUnit builds a new instance for each test, so every test gets its own
 * service on a free port, and Dispose stops it. The shipment cache and the REST adapter are also
 * tested directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Widget;
using Newtonsoft.Json;
using PrineVio.NFC.Droid.App;
using PrineVio.NFC.Droid.App.Providers;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Retail;
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo;
using PrineVio.StandIn.Servers;
using Xunit;
using static PrineVio.NFC.Tests.Host;

namespace PrineVio.NFC.Tests
{
    /// <summary>
    /// The shipment jobs through MainActivity, reporting to the DalriTo stand-in on 127.0.0.1.
    /// </summary>
    public sealed class ShipmentJobTests : IDisposable
    {
        private readonly DalriToStandIn service = new DalriToStandIn();
        private readonly List<string> requests = new List<string>();

        public ShipmentJobTests()
        {
            // Records each handled request as "METHOD path status", for example "POST
            // /api/shipment 401". The list is locked on every add, and the token test compares the
            // whole sequence in order.
            service.RequestHandled += (method, path, status) => { lock (requests) { requests.Add($"{method} {path} {status}"); } };
            service.Start(FreePort(), Constants.UserName, Constants.Password);
        }

        public void Dispose() => service.Dispose();

        /// <summary>
        /// Builds one container per lock id. For example, 2001 gives container "C2001", named
        /// "Rollbox 2001", with lock Id "2001". The warehouse gets one pin, and the destination
        /// gets no pins.
        /// </summary>
        private static Shipment NewShipment(string id, params uint[] slIds) => new Shipment
        {
            Id = id,
            Tenant = new Tenant
            {
                Id = "T1",
                Warehouse = new Warehouse { Id = "W1", Pins = new List<ulong?> { 135791 } },
                Partner = new Partner { Id = "P1", Customer = new Customer { Id = "C1", Destination = new Destination { Id = "D1", Name = "Filiale Nord" } } }
            },
            Containers = slIds.Select(slId => new Container { Id = "C" + slId, Name = "Rollbox " + slId, SecurityLock = new SecurityLock { Id = slId.ToString() } }).ToList()
        };

        private MainActivity Launch(string command, Shipment shipment) => Host.Launch(Intent(command).PutExtra(Key(Extra.Shipment), JsonConvert.SerializeObject(shipment))
            .PutExtra(Key(Extra.BaseUrl), $"http://127.0.0.1:{service.Port}").PutExtra(Key(Extra.PartnerKey), "P1"));

        /// <summary>
        /// Renders every adapter row and joins the slIdView text with the state drawable's resource
        /// name, giving for example "Rollbox 2001 redLedOff".
        /// </summary>
        private static string[] Rows(Activity activity)
        {
            var list = activity.FindViewById<ListView>(Resource.Id.containerListView);
            return Enumerable.Range(0, list.Adapter.Count).Select(i => list.Adapter.GetView(i, null, list)).
                Select(row => row.FindViewById<TextView>(Resource.Id.slIdView).Text + " " + row.FindViewById<ImageView>(Resource.Id.slStateView).Drawable.ResourceName).ToArray();
        }

        /// <summary>
        /// Takes the first payload frame with code pair (17, 17) and returns its Data[1], which the
        /// tests compare with WorkingMode values.
        /// </summary>
        private static uint WorkingMode(Android.Nfc.Tag tag) => Locks.Frames(tag.Payload()).WithCode(17, 17).First().Data[1];

        [Fact]
        public void PrepareShipmentWritesEachLockMarksItCachesAndReportsTheShipment()
        {
            var activity = Launch("PrepareShipment", NewShipment("ship-prepare", 2001, 2002));
            Assert.Equal(new[] { "Rollbox 2001 redLedOff", "Rollbox 2002 redLedOff" }, Rows(activity));

            // The activity must stay open after the first lock and finish only once the last
            // listed lock has been written.
            var first = Present(Locks.Tag(2001, Droid.BO.Enums.WorkingMode.Neutral));
            Assert.False(activity.IsFinishing);
            var second = Present(Locks.Tag(2002, Droid.BO.Enums.WorkingMode.Neutral));

            Assert.True(activity.IsFinishing);
            Assert.Equal((uint)Droid.BO.Enums.WorkingMode.Emptied, WorkingMode(first));
            Assert.Equal((uint)Droid.BO.Enums.WorkingMode.Emptied, WorkingMode(second));
            Assert.All(Rows(activity), row => Assert.EndsWith("redLedOn", row));
            Assert.Contains(UserDialogs.Toasts, toast => toast.Message == "Behälter Rollbox 2002 wurde erfolgreich übertragen.");
            // The service must have received two posts for the two locks.
            Assert.Equal(2, service.Posts.Count);
            Assert.True(File.Exists(Path.Combine(Storage, "Android/data/eu.prinevio.nfc/PrineVio_Data/NFC_Module_Retail_Api_Token.txt")));
            // The shipment was built with no master codes or destination pins, so these counts of
            // three must come from the prepare step.
            Assert.All(service.GetShipment("ship-prepare").Containers, c => Assert.Equal(3, c.SecurityLock.MasterCodes.Count));
            Assert.Equal(3, service.GetShipment("ship-prepare").Tenant.Partner.Customer.Destination.Pins.Count);
            // Reads back the locally cached copy, which must mark every container as prepared and
            // keep its name.
            var cached = new ShipmentProvider(string.Empty, null).GetShipmentFromDisk("ship-prepare");
            Assert.All(cached.Containers, c => Assert.True(c.IsPrepared));
            Assert.Equal("Rollbox 2001", cached.Containers[0].Name);
        }

        [Fact]
        public void ReadyForShippingLoadsTheShipmentFromTheServiceAndReportsEachLock()
        {
            var shipment = NewShipment("ship-ready", 2101, 2102);
            // The null first pin checks that a missing pin doesn't stop the job.
            shipment.Tenant.Partner.Customer.Destination.Pins = new List<ulong?> { null, 246810 };
            service.AddShipment(shipment);
            // Only the id is passed, so the containers and pins must be loaded from the service.
            var activity = Launch("ReadyForShipping", new Shipment { Id = "ship-ready" });
            Assert.Equal(2, Rows(activity).Length);

            // The locks are presented in reverse list order, which shows that the job accepts any
            // order.
            var first = Present(Locks.Tag(2102, Droid.BO.Enums.WorkingMode.Emptied));
            var second = Present(Locks.Tag(2101, Droid.BO.Enums.WorkingMode.Emptied));

            Assert.True(activity.IsFinishing);
            Assert.Equal((uint)Droid.BO.Enums.WorkingMode.Sealed, WorkingMode(first));
            Assert.Equal((uint)Droid.BO.Enums.WorkingMode.Sealed, WorkingMode(second));
            // In the (17, 13) frame whose Data[1] is 1, the eight bytes from Data[2] must equal
            // BitConverter's bytes for the pin 246810.
            Assert.Equal(BitConverter.GetBytes(246810UL), Locks.Frames(first.Payload()).WithCode(17, 13).Single(f => f.Data[1] == 1).Data.Skip(2).Take(8).ToArray());
            Assert.All(Rows(activity), row => Assert.EndsWith("redLedOn", row));
            Assert.Equal(2, service.Posts.Count);
            Assert.All(service.GetShipment("ship-ready").Containers, c => Assert.True(c.IsReady));
        }

        [Fact]
        public void AReturnMarksEachLockAndAddsTheContainerThatTheShipmentLacksWithItsNameFromTheService()
        {
            // Lock 2202 exists only in another shipment on the service, and that is where its
            // container name must come from.
            service.AddShipment(NewShipment("ship-elsewhere", 2202));
            var activity = Launch("ContainerReturned", NewShipment("ship-return", 2201));

            var first = Present(Locks.Tag(2201, Droid.BO.Enums.WorkingMode.Sealed));
            Present(Locks.Tag(2202, Droid.BO.Enums.WorkingMode.Sealed));
            // Pressing the action button ends the return once both locks are read.
            activity.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.fab).PerformClick();

            Assert.True(activity.IsFinishing);
            Assert.Equal((uint)Droid.BO.Enums.WorkingMode.Assigned, WorkingMode(first));
            // The rows are sorted before comparing because the position of the added container is
            // not checked.
            Assert.Equal(new[] { "Rollbox 2201 redLedOn", "Rollbox 2202 redLedOn" }, Rows(activity).OrderBy(r => r));
            var reported = service.GetShipment("ship-return");
            Assert.Equal(2, reported.Containers.Count);
            Assert.All(reported.Containers, c => Assert.True(c.IsReturned));
        }

        [Fact]
        public void TheAdapterLogsInAgainWhenTheServiceDoesNotKnowItsToken()
        {
            var tokenFile = Path.Combine(Storage, "token-" + Guid.NewGuid().ToString("N"));
            // A fresh token file means no earlier test's token is reused.
            var earlier = new DalriToStandIn();
            earlier.Start(FreePort(), Constants.UserName, Constants.Password);
            // This first service issues a token into tokenFile and is then disposed. Its requests
            // are not recorded.
            Assert.True(new DalriToRestApiAdapter(new RestApiHelper(null, $"http://127.0.0.1:{earlier.Port}"), tokenFile).PrepareShipment(NewShipment("ship-token", 2301)));
            earlier.Dispose();

            // The test's service has never seen that token, so it answers 401. The adapter must
            // then log in and repeat the post, which gives exactly the three requests below.
            Assert.True(new DalriToRestApiAdapter(new RestApiHelper(null, $"http://127.0.0.1:{service.Port}"), tokenFile).PrepareShipment(NewShipment("ship-token", 2301)));

            Assert.Equal(new[] { "POST /api/shipment 401", "POST /api/account/login 200", "POST /api/shipment 200" }, requests);
            Assert.NotNull(service.GetShipment("ship-token"));
            // An id the service doesn't know yields null.
            Assert.Null(new DalriToRestApiAdapter(new RestApiHelper(null, $"http://127.0.0.1:{service.Port}"), tokenFile).GetShipment("ship-unknown"));
        }

        [Fact]
        public void TheShipmentCacheKeepsTheShipmentEncrypted()
        {
            var provider = new ShipmentProvider(string.Empty, null);
            var shipment = NewShipment("ship-cache-" + Guid.NewGuid().ToString("N"), 2401, 2402);
            // The umlaut and the prepared flag check that these values survive the encrypted round
            // trip.
            shipment.Containers[0].Name = "Gitterbox Süd";
            shipment.Containers[1].SecurityLock.Prepared = true;

            provider.SaveShipmentOnDisk(shipment);
            // a backup left by an interrupted save doesn't stop the next save
            var path = Path.Combine(ShipmentProvider.GetShipmentsPath(), shipment.Id);
            // An "_1" copy left next to the cache file must be removed by the next save.
            File.WriteAllText(path + "_1", "an earlier copy");
            provider.SaveShipmentOnDisk(shipment);

            Assert.True(provider.ShipmentExists(shipment.Id));
            Assert.False(File.Exists(path + "_1"));
            // The plain container name must not appear in the stored file.
            Assert.DoesNotContain("Gitterbox", File.ReadAllText(path));
            // Comparing the JSON of both objects checks that every field round-trips.
            Assert.Equal(JsonConvert.SerializeObject(shipment), JsonConvert.SerializeObject(provider.GetShipmentFromDisk(shipment.Id)));
        }
    }
}

/*
 * Covers two entry points: SetState started through MainActivity, and a pickup driven directly
 * through Communication and the static Nfc class. SetState is checked by the working mode it
 * writes, and by being refused for a tag that is already registered. For the pickup, the test sets
 * Nfc's activity and vibrator and starts listening. It then waits for a new vibration before
 * feeding in a tag through Nfc.SetTag and Nfc.ExtractPayload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Newtonsoft.Json;
using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.Comm;
using Xunit;
using static PrineVio.NFC.Tests.Host;

namespace PrineVio.NFC.Tests
{
    /// <summary>
    /// SetState through MainActivity, and PickupAsync with a location provider for a caller that
    /// drives the Nfc class with foreground dispatch.
    /// </summary>
    public class SetStateAndProviderPickupTests
    {
        [Fact]
        public void SetStateWritesTheWorkingModeOfTheAskedState()
        {
            // The requested state is passed as its int value.
            var activity = Launch(Intent("SetState").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.State), (int)PrineVio.NFC.Droid.BO.Enums.State.Submitted));
            var tag = Present(Locks.Tag(1010, WorkingMode.Production, registered: false));

            Assert.Equal(Result.Ok, activity.ResultCode);
            Assert.Equal(1010u, JsonConvert.DeserializeObject<LockData>(activity.ResultJson()).SLId);
            // Submitted is written as Standard mode, and RuleTests shows a registered Standard tag
            // reading back as Submitted.
            Assert.Equal((uint)WorkingMode.Standard, Locks.Frames(tag.Payload()).WithCode(17, 17).Single().DestinationAddress);

            var registered = Launch(Intent("SetState").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.State), (int)PrineVio.NFC.Droid.BO.Enums.State.Submitted));
            // A registered tag in Neutral mode is refused.
            Present(Locks.Tag(1011, WorkingMode.Neutral));
            Assert.Equal(Result.Canceled, registered.ResultCode);
        }

        [Fact]
        public async Task PickupWithALocationProviderAsksItByTheTagsSystemIdAndSupplyPoint()
        {
            var asked = new List<(uint, uint)>();
            // Records each call, so the test can check which system id and supply point the pickup
            // asked for.
            Func<uint, uint, Task<byte[]>> provider = (systemId, supplyPoint) =>
            {
                asked.Add((systemId, supplyPoint));
                return Task.FromResult(Locks.LocationLockData());
            };
            var vibrator = (Vibrator)Application.Context.GetSystemService(Context.VibratorService);
            // Nfc is static, so this activity and vibrator stay set for the rest of the process.
            Nfc.CurrentActivity = new Activity();
            Nfc.Vibrator = vibrator;
            await Nfc.StartListeningAsync();
            // Starting to listen enables foreground dispatch for the current activity.
            Assert.Same(Nfc.CurrentActivity, NfcAdapter.GetDefaultAdapter(null).ForegroundDispatchActivity);

            // starts a pickup and waits until its read asks for a tag
            Task<LockData> StartPickup()
            {
                var vibrations = vibrator.Vibrations.Count;
                var started = Communication.Instance.PickupAsync(null, Locks.CommonLockData(), new List<byte[]> { Locks.ContainerTypeLockData() }, provider, "employee 7", Guid.NewGuid(), false, true);
                Assert.True(SpinWait.SpinUntil(() => vibrator.Vibrations.Count > vibrations, 10000));
                return started;
            }

            // a blank tag ends the wait without lock data
            var blank = StartPickup();
            // An intent that carries no NDEF messages.
            Nfc.ExtractPayload(new Intent());
            Assert.Null(await blank);

            var pickup = StartPickup();
            var tag = NewTag(Locks.Tag(1012, WorkingMode.Standard));
            // The tag is set first, and then its NDEF message is handed in the way a dispatched
            // intent carries it.
            Nfc.SetTag(tag);
            Nfc.ExtractPayload(new Intent().PutExtra(NfcAdapter.ExtraNdefMessages, new IParcelable[] { tag.Message }));
            var lockData = await pickup;
            await Nfc.StopListeningAsync();

            // The provider was asked exactly once, with the tag's system id and its customer
            // value, 21, as the supply point.
            Assert.Equal(new[] { (Locks.SystemId, (uint)Locks.Customer) }, asked);
            Assert.Equal(1012u, lockData.SLId);
            Assert.Equal("4711", lockData.CustomerId);
            // The pickup wrote Sealed, the same as a pickup started through MainActivity.
            Assert.Equal((uint)WorkingMode.Sealed, Locks.Frames(tag.Payload()).WithCode(17, 17).Single().DestinationAddress);
        }
    }
}

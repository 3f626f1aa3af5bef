/*
 * Runs each lock job from start to finish. The test launches a job intent, presents a lock tag
 * built by Locks, and then checks three things: the activity's result code, the LockData it
 * returned as JSON, and the frames left on the tag. Frames are read back with Locks.Frames and
 * picked out by their two-byte command code. The working mode a job wrote is read from the
 * destination address of the 17/17 frame, which is where Locks.WorkingModeFrame puts it. A refused
 * job must end Canceled and leave the tag's payload byte for byte as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Android.App;
using Android.Nfc;
using Newtonsoft.Json;
using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.Enums;
using Xunit;
using static PrineVio.NFC.Tests.Host;

namespace PrineVio.NFC.Tests
{
    /// <summary>
    /// The lock jobs as the calling app starts them: an Intent for MainActivity, then the lock's tag.
    /// </summary>
    public class LockJobTests
    {
        /// <summary>
        /// Accepts only a job that ended with Result.Ok and is finishing, then returns the LockData
        /// parsed from the activity's result JSON. A failed job therefore stops the test here
        /// rather than at a later field check.
        /// </summary>
        private static LockData Ok(Activity activity)
        {
            Assert.Equal(Result.Ok, activity.ResultCode);
            Assert.True(activity.IsFinishing);
            return JsonConvert.DeserializeObject<LockData>(activity.ResultJson());
        }

        /// <summary>
        /// Takes the mode from the destination address of the single 17/17 frame. Single throws if
        /// the job wrote no such frame or more than one, and that also fails the test.
        /// </summary>
        private static uint WorkingModeWritten(Tag tag) => Locks.Frames(tag.Payload()).WithCode(17, 17).Single().DestinationAddress;

        [Fact]
        public void RegisterWritesTheContainerTypeAndTheVerifiedWorkingModeWithEncryptedFrames()
        {
            // The common lock data supplies the lookups and the standard frames, and the owner
            // field supplies one container type. The device and user keys come back in the result
            // as SiteNo and EmployeeNo.
            var activity = Launch(Intent("Register").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.OwnerField), Locks.ContainerTypeLockData())
                .PutExtra(Key(Extra.DeviceKey), "site 1").PutExtra(Key(Extra.UserKey), "employee 7"));
            // Register accepts this state: an unregistered tag in Production mode, whose customer,
            // container type and material fields are all 0xFFFFFFFF.
            var tag = Present(Locks.Tag(1001, WorkingMode.Production, registered: false));

            var lockData = Ok(activity);
            Assert.Equal(1001u, lockData.SLId);
            Assert.Equal("site 1", lockData.SiteNo);
            Assert.Equal("employee 7", lockData.EmployeeNo);
            // WASO-120 is the default equipment number of ContainerTypeLockData, because the
            // unregistered tag holds no container type to look up.
            Assert.Equal("WASO-120", lockData.EquipmentNo);
            // The job records one event, and its bytes hold a single frame with command code 0x10
            // 0x01. That is the code DTPHandler.CreateGetEventCommand produces in RuleTests.
            Assert.Equal(new byte[] { 0x10, 0x01 }, Locks.Frames(lockData.Events.Single().Value).Single().CommandCode);

            var frames = Locks.Frames(tag.Payload());
            // Neutral is written even though the tag was in Production mode.
            Assert.Equal((uint)WorkingMode.Neutral, frames.WithCode(17, 17).Single().DestinationAddress);
            // The common lock data's time frame and the container type's own 17/24 frame are each
            // written exactly once.
            Assert.Single(frames.WithCode(2, 0));
            Assert.Single(frames.WithCode(17, 24));
            // The expected IV is 16 bytes: ten zero bytes, then the low three bytes of the system
            // id twice. With SystemId 0x0A1B2C on a little-endian machine, that is ten zeros
            // followed by 2C 1B 0A 2C 1B 0A.
            var iv = new byte[8].Concat(new byte[2]).Concat(BitConverter.GetBytes(Locks.SystemId).Take(3)).Concat(BitConverter.GetBytes(Locks.SystemId).Take(3)).ToArray();
            using var aes = Aes.Create();
            // Locks.Tag put this session key into the handshake frame, so the job can only get it
            // by reading the tag.
            aes.Key = Locks.SessionKey;
            // The 17/30 frame that was flagged for encryption must carry its plain bytes 0 to 15
            // encrypted with AES-CBC, no padding, under that key and IV. The 16 bytes fill exactly
            // one block.
            Assert.Equal(aes.EncryptCbc(Enumerable.Range(0, 16).Select(i => (byte)i).ToArray(), iv, PaddingMode.None), frames.WithCode(17, 30).Single().Data);

            // a command that can't be converted fails the job before anything is written
            var refused = Launch(Intent("Register").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.OwnerField), Locks.ContainerTypeLockData(twoFramesInOneCommand: true)));
            // A separate SLId keeps this refused run apart from the first tag. The owner field's
            // second command entry holds two frames.
            var payload = Locks.Tag(1011, WorkingMode.Production, registered: false);
            var untouched = Present(payload);
            Assert.Equal(Result.Canceled, refused.ResultCode);
            // Comparing the whole payload shows that not even the time frame was written.
            Assert.Equal(payload, untouched.Payload());
        }

        [Fact]
        public void SubmitWritesTheLocationWithTheEquipmentIdAndTheAssignedWorkingMode()
        {
            // A fresh transaction id, which must come back unchanged in the result.
            var transaction = Guid.NewGuid();
            // The owner field is a JSON list here. Its first entry, WASO-80, has no lookup in the
            // common lock data. Its second entry is WASO-120, which the lookups give for container
            // type 7 on the registered tag.
            var activity = Launch(Intent("Submit").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.OwnerField), JsonConvert.SerializeObject(new List<byte[]> { Locks.ContainerTypeLockData("WASO-80"), Locks.ContainerTypeLockData() }))
                .PutExtra(Key(Extra.Seals), Locks.LocationLockData()).PutExtra(Key(Extra.UserKey), "employee 7").PutExtra(Key(Extra.TransactionId), transaction.ToString()));
            // A registered tag in Neutral mode. The last test in this class shows Submit refusing
            // a Sealed one.
            var tag = Present(Locks.Tag(1002, WorkingMode.Neutral));

            var lockData = Ok(activity);
            Assert.Equal(1002u, lockData.SLId);
            // 4711 and A-100 are the customer id and the order number from Locks.LocationLockData.
            Assert.Equal("4711", lockData.CustomerId);
            Assert.Equal(transaction, lockData.TransactionId);
            Assert.Equal("A-100", lockData.OrderNo);
            var frames = Locks.Frames(tag.Payload());
            Assert.Equal((uint)WorkingMode.Assigned, frames.WithCode(17, 17).Single().DestinationAddress);
            // Bytes 6 to 9 of the written 17/28 frame hold the container type, 7, as a
            // little-endian uint. The 17/28 frames in both lock data sources carry only zero
            // bytes, so the job put that value there.
            Assert.Equal(BitConverter.GetBytes((uint)Locks.ContainerType), frames.WithCode(17, 28).Single().Data.Skip(6).Take(4).ToArray());
            Assert.Single(frames.WithCode(17, 11));
            Assert.Single(frames.WithCode(2, 0));
        }

        [Fact]
        public void CorrectSubmissionWritesTheVerifiedWorkingModeForTheMatchingSLIdOnly()
        {
            // The ErpSystemId extra names the SLId that the correction is for. The same intent is
            // launched twice below.
            var intent = Intent("CorrectSubmission").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.Seals), Locks.LocationLockData()).PutExtra(Key(Extra.ErpSystemId), 1003);
            var activity = Launch(intent);
            var tag = Present(Locks.Tag(1003, WorkingMode.Assigned));

            Assert.Equal(1003u, Ok(activity).SLId);
            Assert.Equal((uint)WorkingMode.Neutral, WorkingModeWritten(tag));
            // Besides the working mode frame, exactly one other frame is written.
            Assert.Equal(2, Locks.Frames(tag.Payload()).Count);

            // Relaunching with the same ErpSystemId but presenting SLId 1009 tests the SLId check.
            // The job ends Canceled, returns SLId 0 and leaves the tag's bytes untouched.
            var other = Launch(intent);
            var otherPayload = Locks.Tag(1009, WorkingMode.Standard);
            var otherTag = Present(otherPayload);
            Assert.Equal(Result.Canceled, other.ResultCode);
            Assert.Equal(0u, JsonConvert.DeserializeObject<LockData>(other.ResultJson()).SLId);
            Assert.Equal(otherPayload, otherTag.Payload());
        }

        [Fact]
        public void PickupSealsTheLockAndCorrectPickupRestoresItsFormerWorkingMode()
        {
            var pickup = Launch(Intent("Pickup").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.OwnerField), JsonConvert.SerializeObject(new List<byte[]> { Locks.ContainerTypeLockData() }))
                .PutExtra(Key(Extra.Seals), Locks.LocationLockData()).PutExtra(Key(Extra.UserKey), "employee 7").PutExtra(Key(Extra.TransactionId), Guid.NewGuid().ToString()));
            // The tag starts in Standard mode, and CorrectPickup below has to bring this mode
            // back.
            var tag = Present(Locks.Tag(1004, WorkingMode.Standard));

            Assert.Equal(1004u, Ok(pickup).SLId);
            var frames = Locks.Frames(tag.Payload());
            Assert.Equal((uint)WorkingMode.Sealed, frames.WithCode(17, 17).Single().DestinationAddress);
            // The order is fixed: the location's 17/28 and 17/11 frames, then the working mode,
            // then the time frame. The location's 17/24 frame is not written.
            Assert.Equal(new[] { "17/28", "17/11", "17/17", "2/0" }, frames.Select(f => $"{f.CommandCode[0]}/{f.CommandCode[1]}"));

            // The correction targets SLId 1004, the lock that was just picked up earlier in this
            // same test.
            var correction = Launch(Intent("CorrectPickup").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.Seals), Locks.LocationLockData()).PutExtra(Key(Extra.ErpSystemId), 1004));
            var correctedTag = Present(Locks.Tag(1004, WorkingMode.Sealed));

            Assert.Equal(1004u, Ok(correction).SLId);
            var corrected = Locks.Frames(correctedTag.Payload());
            // The correction first writes an extra 17/2 frame, then the same sequence the pickup
            // wrote.
            Assert.Equal(new[] { "17/2", "17/28", "17/11", "17/17", "2/0" }, corrected.Select(f => $"{f.CommandCode[0]}/{f.CommandCode[1]}"));
            // Standard is the mode from before the pickup, not the Sealed mode the tag now holds.
            Assert.Equal((uint)WorkingMode.Standard, corrected.WithCode(17, 17).Single().DestinationAddress);

            // without a stored pickup, e.g. after a restart, the supply point's working mode is written
            var unknown = Launch(Intent("CorrectPickup").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.Seals), Locks.LocationLockData()).PutExtra(Key(Extra.ErpSystemId), 1013));
            // SLId 1013 was not picked up earlier in this test.
            var unknownTag = Present(Locks.Tag(1013, WorkingMode.Sealed));
            Assert.Equal(1013u, Ok(unknown).SLId);
            Assert.Equal((uint)WorkingMode.Standard, WorkingModeWritten(unknownTag));
        }

        [Fact]
        public void UnregisterWritesTheResetFramesWithoutAWorkingMode()
        {
            // Unregister gets neither an owner field nor seals, only the common lock data and the
            // two keys.
            var activity = Launch(Intent("Unregister").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.DeviceKey), "site 1").PutExtra(Key(Extra.UserKey), "employee 7"));
            var tag = Present(Locks.Tag(1005, WorkingMode.Standard));

            Assert.Equal(1005u, Ok(activity).SLId);
            // All three frames come from CommonLockData: the time frame, the 17/28 frame of 14
            // zero bytes, and the 17/9 frame addressed to uint.MaxValue. No 17/17 frame is among
            // them.
            Assert.Equal(new[] { "2/0", "17/28", "17/9" }, Locks.Frames(tag.Payload()).Select(f => $"{f.CommandCode[0]}/{f.CommandCode[1]}"));
        }

        [Fact]
        public void UnregisterSLIdAnswersForTheGivenSLIdAndLeavesTheTag()
        {
            // There is no LockData extra, so the SLId comes only from ErpSystemId.
            var activity = Launch(Intent("UnregisterSLId").PutExtra(Key(Extra.DeviceKey), "site 1").PutExtra(Key(Extra.UserKey), "employee 7").PutExtra(Key(Extra.ErpSystemId), 1006));
            var payload = Locks.Tag(1006, WorkingMode.Standard);
            var tag = Present(payload);

            var lockData = Ok(activity);
            Assert.Equal(1006u, lockData.SLId);
            // Two events come back even though nothing is written to the tag.
            Assert.Equal(2, lockData.Events.Count);
            Assert.Equal(payload, tag.Payload());
        }

        [Fact]
        public void IdentifyReadsTheLockAndWritesOnlyTheTimeFrames()
        {
            var activity = Launch(Intent("Identify").PutExtra(Key(Extra.LockData), Locks.CommonLockData()));
            // Identify accepts a Sealed tag, a state that Submit refuses in the last test of this
            // class.
            var tag = Present(Locks.Tag(1007, WorkingMode.Sealed));

            var lockData = Ok(activity);
            Assert.Equal(1007u, lockData.SLId);
            Assert.Equal("WASO-120", lockData.EquipmentNo);
            Assert.Equal(Locks.SystemId, lockData.SystemId);
            // Single checks both that exactly one frame was written and that it is the time frame.
            Assert.Equal(new byte[] { 2, 0 }, Locks.Frames(tag.Payload()).Single().CommandCode);
        }

        [Fact]
        public void ATagInAnotherStateIsRefusedWithAnEmptyLockDataAndLeftAsItWas()
        {
            // The Submit setup is valid, as in the Submit test above; only the Sealed tag below
            // makes the job refuse.
            var activity = Launch(Intent("Submit").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.OwnerField), JsonConvert.SerializeObject(new List<byte[]> { Locks.ContainerTypeLockData() }))
                .PutExtra(Key(Extra.Seals), Locks.LocationLockData()));
            var payload = Locks.Tag(1008, WorkingMode.Sealed);
            var tag = Present(payload);

            Assert.Equal(Result.Canceled, activity.ResultCode);
            Assert.True(activity.IsFinishing);
            // The result is exactly a serialized empty LockData, so no field read from the tag,
            // not even its SLId, is returned.
            Assert.Equal(JsonConvert.SerializeObject(new LockData()), activity.ResultJson());
            Assert.Equal(payload, tag.Payload());
        }
    }
}

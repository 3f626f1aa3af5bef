/*
 * Tests the rules underneath the jobs one at a time, without an activity or a tag. DTPHandler
 * parses payloads built by Locks back into frames, and a bad CRC or length raises its own
 * exception. Lock data JSON is checked against its CRC16. LockData.Update turns a tag into fields
 * through the common lock data's lookups. The Check methods decide which jobs a lock allows, based
 * on its State, a force flag and its SLId.
 */
using System;
using System.Linq;
using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.BinaryData;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Exceptions;
using Xunit;

namespace PrineVio.NFC.Tests
{
    /// <summary>
    /// The rules that the lock jobs rest on: frame build and parse, CRCs, lock data, state checks.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void FramesWithSequenceNumbersAndWithoutDataAreSplitAndRead()
        {
            // A response frame with a sequence number, so the parser has to handle that optional
            // field.
            var withSequence = new DTPCommand { CommandCode = new byte[] { 17, 5 }, CommandDirection = CommandDirection.Response, UseSequenceNumber = UseSequenceNumber.On, SequenceNumber = 0x1234, Data = new byte[] { 7, 8, 9 } };
            // Three frames back to back: one with a sequence number, one with no data, and one
            // with a destination address.
            var payload = withSequence.GetNFCByteArray().Concat(Locks.UtcFrame).Concat(Locks.WorkingModeFrame(WorkingMode.Sealed)).ToArray();

            var frames = Locks.Frames(payload);

            Assert.Equal(3, frames.Count);
            Assert.Equal(0x1234, frames[0].SequenceNumber);
            Assert.Equal(new byte[] { 7, 8, 9 }, frames[0].Data);
            Assert.Equal(new byte[] { 2, 0 }, frames[1].CommandCode);
            Assert.Empty(frames[1].Data);
            Assert.Equal((uint)WorkingMode.Sealed, frames[2].DestinationAddress);
            // A payload of one frame without data still parses as exactly one frame.
            Assert.Single(Locks.Frames(Locks.UtcFrame));
        }

        [Fact]
        public void AFrameWhoseCrcDoesNotMatchIsRefused()
        {
            var frame = Locks.Frame(17, 24, new byte[] { 1, 2, 3 });
            // Inverts the byte four places from the end, so the CRC check no longer agrees with
            // the frame's contents.
            frame[frame.Length - 4] ^= 0xFF;

            Assert.Throws<InvalidCrcException>(() => Locks.Frames(frame));
            Assert.Throws<InvalidLengthException>(() => Locks.Frames(new byte[] { 0x1B, 0x02, 0, 2, 0, 0, 0, 0x1B, 0x03 }));
        }

        [Fact]
        public void TheEventFrameAgreesWithItsHeader()
        {
            // Builds the get-event frame for CustomerTransfering with 0x0102, then parses it back.
            var frame = Locks.Frames(new DTPHandler().CreateGetEventCommand(AutoEventCode.CustomerTransfering, 0x0102)).Single();

            Assert.Equal(new byte[] { 0x10, 0x01 }, frame.CommandCode);
            Assert.Equal(17, frame.Data.Length);
            Assert.Equal((byte)AutoEventCode.CustomerTransfering, frame.Data[3]);
            // 0x0102 lands in data bytes 8 and 9 with the low byte first, as 2 then 1.
            Assert.Equal(new byte[] { 2, 1 }, frame.Data.Skip(8).Take(2).ToArray());
        }

        [Fact]
        public void LockDataIsReadBehindItsCrc()
        {
            var bytes = Locks.CommonLockData();

            var common = LockDataBase.FromByteArray<CommonLockData>(bytes);
            Assert.Equal(Locks.SystemId, common.SystemId);
            // The lookups map container type 7 to WASO-120. A type with no entry, 99 here, throws.
            Assert.Equal("WASO-120", common.GetEquipmentNo(Locks.ContainerType, 1));
            Assert.Throws<ContainerNotRegisteredException>(() => common.GetEquipmentNo(99, 1));

            // Flipping the lowest bit of the fourth JSON byte is enough for the CRC check to
            // refuse the data.
            bytes[3] ^= 0x01;
            Assert.Throws<InvalidDataCrcException>(() => LockDataBase.FromByteArray<CommonLockData>(bytes));
        }

        [Fact]
        public void TheTagIsReadIntoLockData()
        {
            var lockData = new LockData();
            // Update needs both the tag and the common lock data, because the lookups turn the
            // tag's numbers into names.
            lockData.Update(Locks.Tag(4242, WorkingMode.Standard), LockDataBase.FromByteArray<CommonLockData>(Locks.CommonLockData()));

            Assert.Equal(4242u, lockData.SLId);
            Assert.Equal(Locks.SystemId, lockData.SystemId);
            // A registered tag in Standard mode reads as Submitted.
            Assert.Equal(State.Submitted, lockData.State);
            Assert.Equal("WASO-120", lockData.EquipmentNo);
            // The tag's customer value, 21, comes back as location 4711 through CustomerLookups.
            Assert.Equal("4711", lockData.LocationNo);
            Assert.Equal("M-01", lockData.MaterialNo);
            // 0x21 is the first data byte of the ident frame.
            Assert.Equal((ushort)0x21, lockData.DeviceType);

            var unregistered = new LockData();
            unregistered.Update(Locks.Tag(4242, WorkingMode.Standard, registered: false), LockDataBase.FromByteArray<CommonLockData>(Locks.CommonLockData()));
            Assert.Equal(State.Unregistered, unregistered.State);
            Assert.Null(unregistered.EquipmentNo);
        }

        [Fact]
        public void ALockOfAnotherSystemIsRefusedWithItsOwnSystemIdFirst()
        {
            // The tag's system id, 0x0C0C0C, differs from the lock data's 0x0A1B2C.
            var ex = Assert.Throws<InvalidSystemIdException>(() => new LockData().Update(Locks.Tag(4242, WorkingMode.Neutral, systemId: 0x0C0C0C), LockDataBase.FromByteArray<CommonLockData>(Locks.CommonLockData())));

            // CurrentSystemId holds the tag's id and SystemId the expected one, both as decimal
            // strings.
            Assert.Equal(0x0C0C0C.ToString(), ex.CurrentSystemId);
            Assert.Equal(Locks.SystemId.ToString(), ex.SystemId);
        }

        [Theory]
        [InlineData(nameof(LockData.CheckRegistrable), "Unregistered")]
        [InlineData(nameof(LockData.CheckSubmittable), "Verified")]
        [InlineData(nameof(LockData.CheckSubmitCorrectable), "PreSubmitted,Submitted")]
        [InlineData(nameof(LockData.CheckPickupable), "Unregistered,Verified,PreSubmitted,Submitted")]
        [InlineData(nameof(LockData.CheckPickupCorrectable), "PickedUp")]
        public void EachStateCheckAcceptsOnlyItsStates(string check, string accepted)
        {
            // Every State value goes through the check, so the accepted list must name every state
            // the check allows.
            foreach (State state in Enum.GetValues(typeof(State)))
            {
                var lockData = new LockData { SLId = 1, State = state };
                // Register and Pickup run unforced here, so only their plain rules are tested.
                Action run = check switch
                {
                    nameof(LockData.CheckRegistrable) => () => lockData.CheckRegistrable(false),
                    nameof(LockData.CheckSubmittable) => lockData.CheckSubmittable,
                    nameof(LockData.CheckSubmitCorrectable) => lockData.CheckSubmitCorrectable,
                    nameof(LockData.CheckPickupable) => () => lockData.CheckPickupable(false),
                    _ => lockData.CheckPickupCorrectable,
                };
                var refused = Record.Exception(run);
                // A state passes exactly when it is in the accepted list.
                Assert.True(accepted.Split(',').Contains(state.ToString()) == (refused == null), $"{check} with {state}");
                Assert.True(refused == null || refused is LocalizedException);
            }
        }

        [Fact]
        public void ForcingChangesWhatRegisterAndPickupAccept()
        {
            // With force, Register accepts a Submitted lock.
            new LockData { State = State.Submitted }.CheckRegistrable(true);
            new LockData { State = State.Emptied }.CheckPickupable(true);
            // Even with force, Pickup refuses a lock that is already PickedUp.
            Assert.Throws<ContainerNotSubmittedException>(() => new LockData { State = State.PickedUp }.CheckPickupable(true));
        }

        [Fact]
        public void TheSLIdMustMatchUnlessNoneIsGiven()
        {
            var lockData = new LockData { SLId = 4242 };
            // 0 and uint.MaxValue both count as no SLId given, so they match any lock.
            lockData.CheckSLIdMatch(0);
            lockData.CheckSLIdMatch(uint.MaxValue);
            lockData.CheckSLIdMatch(4242);
            Assert.Throws<SLIdException>(() => lockData.CheckSLIdMatch(4243));
        }
    }
}

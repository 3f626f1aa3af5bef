/*
 * Builds the byte inputs the lock jobs take: a lock tag's payload, and the JSON lock data with its
 * CRC that the calling app passes as extras. Tag, CommonLockData, ContainerTypeLockData and
 * LocationLockData all build their frames through Frame, which wraps DTPCommand.GetNFCByteArray.
 * Frames and WithCode parse a payload back so tests can pick frames by command code. The constants
 * tie both sides together: the numbers written into a tag are the ones the lookups in
 * CommonLockData translate, for example container type 7 to WASO-120 and customer 21 to 4711.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.BinaryData;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Helpers;

namespace PrineVio.NFC.Tests
{
    /// <summary>
    /// Builds what a lock's tag holds (its handshake and ident frames) and the lock data that the
    /// calling app hands in, as the device and the app would.
    /// </summary>
    internal static class Locks
    {
        /// <summary>
        /// Only the low three bytes go into a tag and into the encryption IV.
        /// </summary>
        public const uint SystemId = 0x0A1B2C;
        /// <summary>
        /// The value written into the customer, container type and material fields of an
        /// unregistered tag.
        /// </summary>
        public const uint Unassigned = 0xFFFFFFFF;
        public const int ContainerType = 7;
        public const int Customer = 21;
        public const int Material = 3;
        /// <summary>
        /// Sixteen bytes, 11, 22, up to 176, used as an AES-128 key. The tag carries this key, and
        /// LockJobTests encrypts with it to predict the written frame.
        /// </summary>
        public static readonly byte[] SessionKey = Enumerable.Range(1, 16).Select(i => (byte)(i * 11)).ToArray();

        /// <summary>
        /// The tag of a lock: the handshake frame (start session, from the lock's SLId) and the
        /// ident frame.
        /// </summary>
        public static byte[] Tag(uint slId, WorkingMode mode, bool registered = true, uint systemId = SystemId)
        {
            // Each handshake field has a fixed offset in the 66 data bytes: working mode at 9,
            // system id at 20 to 22, session key at 23 to 38, session type at 39. Customer,
            // container type and material are four-byte values at 43, 47 and 51.
            var data = new byte[66];
            data[9] = (byte)mode;
            data[12] = 80;
            BitConverter.GetBytes(systemId).Take(3).ToArray().CopyTo(data, 20);
            SessionKey.CopyTo(data, 23);
            data[39] = (byte)SessionType.NFCWakeup;
            // RuleTests shows that a tag with all three fields set to 0xFFFFFFFF reads as
            // Unregistered, with no equipment number.
            BitConverter.GetBytes(registered ? Customer : Unassigned).CopyTo(data, 43);
            BitConverter.GetBytes(registered ? ContainerType : Unassigned).CopyTo(data, 47);
            BitConverter.GetBytes(registered ? Material : Unassigned).CopyTo(data, 51);
            data[65] = 2;
            // The current time goes in at offset 16, so payloads built in different seconds
            // differ. Tests therefore keep the payload they built and compare the tag against that
            // one.
            DateTime.Now.ToByteArrayAsSeconds(true).CopyTo(data, 16);
            // The SLId is stored as the source address of the 0x10 0x00 frame. Reading the tag
            // gives it back, as 4242 in RuleTests.
            var handshake = new DTPCommand { CommandCode = new byte[] { 0x10, 0x00 }, UseSourceDestinationAddress = UseSourceDestinationAddress.On, SourceAddress = slId, Data = data };
            // The ident frame's command code is 17/11. Its first data byte, 0x21, is what
            // RuleTests reads as the device type.
            var ident = new DTPCommand { CommandCode = new byte[] { 0x11, 0x0B }, Data = new byte[] { 0x21, 0, 0x02, 0x01, 0x15, 0x03 } };
            return handshake.GetNFCByteArray().Concat(ident.GetNFCByteArray()).ToArray();
        }

        public static byte[] Frame(byte code, byte subCode, byte[] data, uint destination = 0, bool encrypted = false)
        {
            var command = new DTPCommand { CommandCode = new byte[] { code, subCode }, Data = data };
            // A destination of zero leaves the frame without any address fields.
            if (destination != 0)
            {
                command.UseSourceDestinationAddress = UseSourceDestinationAddress.On;
                command.DestinationAddress = destination;
            }
            var frame = command.GetNFCByteArray();
            if (encrypted)
            {
                // Sets bit 0x20 in the third byte of the finished frame, the flag by which a frame
                // asks for encryption.
                frame[2] |= 0x20;
            }
            return frame;
        }

        /// <summary>
        /// The mode goes into both the data and the destination address, and tests read it back
        /// from the address.
        /// </summary>
        public static byte[] WorkingModeFrame(WorkingMode mode) => Frame(17, 17, new byte[] { 0, (byte)mode }, (uint)mode);

        public static readonly byte[] UtcFrame = Frame(2, 0, new byte[0]);

        public static byte[] CommonLockData(uint systemId = SystemId)
        {
            // One working mode frame for each WorkingMode value, in enum order.
            var commands = Enum.GetValues(typeof(WorkingMode)).Cast<WorkingMode>().Select(WorkingModeFrame).ToList();
            commands.Add(UtcFrame);
            commands.Add(Frame(17, 28, new byte[14]));
            // Unregister writes this frame, addressed to uint.MaxValue, together with the time
            // frame and the 17/28 frame.
            commands.Add(Frame(17, 9, new byte[52], uint.MaxValue));
            return Bytes(new CommonLockData
            {
                SystemId = systemId,
                ContainerTypeLookups = new Dictionary<string, int> { { "WASO-120", ContainerType } },
                CustomerLookups = new Dictionary<string, int> { { "4711", Customer } },
                MaterialLookups = new Dictionary<string, int> { { "M-01", Material } },
                Commands = commands
            });
        }

        /// <summary>
        /// A container type whose commands hold one frame that asks for encryption; when asked, that
        /// command holds a second frame behind it, which the conversion refuses.
        /// </summary>
        public static byte[] ContainerTypeLockData(string equipmentNo = "WASO-120", bool twoFramesInOneCommand = false)
        {
            // A plain 16-byte block holding 0 to 15, which LockJobTests expects to find on the tag
            // encrypted with AES-CBC.
            var encrypted = Frame(17, 30, Enumerable.Range(0, 16).Select(i => (byte)i).ToArray(), encrypted: true);
            if (twoFramesInOneCommand)
            {
                // Appending a second frame makes this one command entry hold two frames.
                encrypted = encrypted.Concat(Frame(17, 25, new byte[] { 4, 5 })).ToArray();
            }
            return Bytes(new ContainerTypeLockData { EquipmentNo = equipmentNo, Commands = new List<byte[]> { Frame(17, 24, new byte[] { 1, 2, 3 }), encrypted } });
        }

        /// <summary>
        /// Its customer, equipment and material numbers are the keys of the lookups in
        /// CommonLockData.
        /// </summary>
        public static byte[] LocationLockData() => Bytes(new LocationLockData
        {
            CustomerId = "4711",
            EquipmentNo = "WASO-120",
            ProtectionClass = "WKZ",
            MaterialNo = "M-01",
            OrderNo = "A-100",
            OrderLineNo = 2,
            Commands = new List<byte[]> { Frame(17, 28, new byte[14]), Frame(17, 11, new byte[] { 0, 1 }), Frame(17, 24, new byte[] { 9 }) }
        });

        public static byte[] Bytes(object lockData)
        {
            // The lock data is UTF-8 JSON followed by the BitConverter bytes of the JSON's CRC16.
            // RuleTests shows that changing one JSON bit makes reading fail.
            var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(lockData));
            return json.Concat(BitConverter.GetBytes(json.CRC16())).ToArray();
        }

        /// <summary>
        /// The frames that a payload holds.
        /// </summary>
        public static IList<DTPCommand> Frames(byte[] payload) => new DTPHandler().FindDTPCommands(payload);

        /// <summary>
        /// Both command code bytes are compared, so 17/17 and 17/11 stay apart.
        /// </summary>
        public static IEnumerable<DTPCommand> WithCode(this IEnumerable<DTPCommand> frames, byte code, byte subCode) =>
            frames.Where(f => f.CommandCode[0] == code && f.CommandCode[1] == subCode);
    }
}

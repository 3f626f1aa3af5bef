/*
 * Unpacks the payload of a DTPCommand into typed fields by reading fixed byte offsets. Multi-byte
 * values are decoded through BitConverter in host byte order. The addresses are copied straight
 * from the command. The session type at offset 39 is checked before the later fields are read, so
 * a payload whose type is not NFCWakeup makes construction throw partway through.
 */
using System;
using System.Linq;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Helpers;

namespace PrineVio.NFC.Droid.BO
{
	/// <summary>
	/// OpCodes.StartSessionRequest via NFC
	/// </summary>
	public class HandshakeStartSessionCommand
	{
		#region Properties

		public uint SourceAddress { get; set; }
		public uint DestinationAddress { get; set; }
		public ushort EventCount { get; set; }
		public short SLReceptionStrength { get; set; }
		public short APReceptionStrength { get; set; }
		public short SLOutputPower { get; set; }
		public byte PacketErrorRate { get; set; }
		public byte BatteryRestCapacity { get; set; }
		public byte StatusFlags { get; set; }
		public byte AlarmFlags { get; set; }
		public DateTime CurrentLockDateTime { get; set; }
		public WorkingMode WorkingMode { get; set; }
		public uint SystemId { get; set; }
		public SessionType SessionType { get; set; }
		public byte[] SessionData { get; set; }
		public byte UseEmptyCheckCard { get; set; }
		public uint CustomerLookupId { get; set; }
		public uint ContainerTypeLookupId { get; set; }
		public uint MaterialTypeLookupId { get; set; }
		public byte[] Groups { get; set; }
		public byte MarkerMode { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// The payload must hold at least 66 bytes, because the last field read is at offset 65; a
		/// shorter array throws from indexing or from BitConverter on a short slice.
		/// </summary>
		public HandshakeStartSessionCommand(DTPCommand command)
		{
			this.SourceAddress = command.SourceAddress;
			this.DestinationAddress = command.DestinationAddress;
			this.EventCount = BitConverter.ToUInt16(command.Data.Take(2).ToArray(), 0);
			this.SLReceptionStrength = BitConverter.ToInt16(command.Data.Skip(2).Take(2).ToArray(), 0);
			this.APReceptionStrength = BitConverter.ToInt16(command.Data.Skip(4).Take(2).ToArray(), 0);
			this.SLOutputPower = BitConverter.ToInt16(command.Data.Skip(6).Take(2).ToArray(), 0);
			this.PacketErrorRate = command.Data[8];
			this.WorkingMode = (WorkingMode)command.Data[9];
			this.BatteryRestCapacity = command.Data[12];
			this.StatusFlags = command.Data[14];
			this.AlarmFlags = command.Data[15];
			// Four bytes at offset 16 hold a count of seconds, decoded least significant byte
			// first and added to the fixed epoch in ToDateTimeAsSeconds.
			this.CurrentLockDateTime = command.Data.Skip(16).Take(4).ToArray().ToDateTimeAsSeconds(true);
			// SystemId takes only three bytes on the wire, so a zero is appended as the fourth,
			// most significant byte; for example, 01 02 03 becomes 0x030201 on a little-endian
			// host.
			this.SystemId = BitConverter.ToUInt32(command.Data.Skip(20).Take(3).ToArray().PadRight(4, (byte)0), 0);
			this.SessionData = command.Data.Skip(23).Take(16).ToArray();
			this.SessionType = (SessionType)command.Data[39];

			if (this.SessionType != SessionType.NFCWakeup) { throw new Exception("Return not a StartSessionRequest: the session type is not valid"); } 
			
			this.UseEmptyCheckCard = command.Data[42];
			this.CustomerLookupId = BitConverter.ToUInt32(command.Data.Skip(43).Take(4).ToArray(), 0);
			this.ContainerTypeLookupId = BitConverter.ToUInt32(command.Data.Skip(47).Take(4).ToArray(), 0);
			this.MaterialTypeLookupId = BitConverter.ToUInt32(command.Data.Skip(51).Take(4).ToArray(), 0);
			this.Groups = command.Data.Skip(55).Take(10).ToArray();
			this.MarkerMode = command.Data.Skip(65).Take(1).ToArray()[0];
		}

		#endregion
	}
}

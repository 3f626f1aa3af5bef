/*
 * Holds the fields of one frame and turns them into bytes for sending. Both builders write the
 * same layout: the ESC STX marker, a control byte made by OR-ing the flag enums, an optional
 * type-of-frame byte, a two-byte command code, a little-endian data length, optional source and
 * destination addresses, an optional sequence number, the data and a CRC-16, then ESC ETX.
 * DTPHandler fills the same properties when it parses received frames. Building changes the
 * object's state: it sets EncryptionType, DataLength and CRC, and for requests that use a sequence
 * number it also sets a fresh SequenceNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrineVio.NFC.Droid.BO.Exceptions;
using PrineVio.NFC.Droid.BO.Helpers;

namespace PrineVio.NFC.Droid.BO
{
    public class DTPCommand
    {
        /// <summary>
        /// The smallest frame that DTPHandler accepts: ESC STX (2), control byte (1), command code
        /// (2), length (2), CRC (2) and ESC ETX (2) add up to 11. Such a frame has no type byte, no
        /// addresses, no sequence number and no data.
        /// </summary>
        public const int MinimumCommandLength = 11;

        /// <summary>
        /// Set by DTPHandler from the received frame. The builders compute the control byte in a
        /// local variable and never write it back to this field.
        /// </summary>
        private byte protocolFormat;

        private byte typeOfFrame;

        private CommandDirection commandDirection;

        private UseSequenceNumber useSequenceNumber;

        private EncryptionType encryptionType;

        private UseSourceDestinationAddress useSourceDestinationAddress;

        private UseTypeOfFrame useTypeOfFrame;

        private byte[] commandCode;

        private ushort dataLength;

        private uint sourceAddress;

        private uint destinationAddress;

        private ushort sequenceNumber;

        private byte[] data;

        /// <summary>
        /// Holds the CRC read from a received frame, or the CRC computed by the last build.
        /// </summary>
        private ushort crc;

        /// <summary>
        /// DTPHandler sets this only for unencrypted frames, by recomputing the CRC over the
        /// received bytes.
        /// </summary>
        private ushort crcExpected;

        /// <summary>
        /// The raw slice that CreateDTPCommand was given, with its markers still attached.
        /// </summary>
        private byte[] fullCommandData;

        public DTPCommand()
        {
        }

        public byte ProtocolFormat { get => protocolFormat; set => protocolFormat = value; }
        public byte TypeOfFrame { get => typeOfFrame; set => typeOfFrame = value; }
        public CommandDirection CommandDirection { get => commandDirection; set => commandDirection = value; }
        public UseSequenceNumber UseSequenceNumber { get => useSequenceNumber; set => useSequenceNumber = value; }
        public EncryptionType EncryptionType { get => encryptionType; set => encryptionType = value; }
        public UseSourceDestinationAddress UseSourceDestinationAddress { get => useSourceDestinationAddress; set => useSourceDestinationAddress = value; }
        public UseTypeOfFrame UseTypeOfFrame { get => useTypeOfFrame; set => useTypeOfFrame = value; }
        public byte[] CommandCode { get => commandCode; set => commandCode = value; }
        public ushort DataLength { get => dataLength; set => dataLength = value; }
        public uint SourceAddress { get => sourceAddress; set => sourceAddress = value; }
        public uint DestinationAddress { get => destinationAddress; set => destinationAddress = value; }
        public ushort SequenceNumber {
            get => sequenceNumber;
            set => sequenceNumber = value;
        }
        public byte[] Data { get => data; set => data = value; }
        public ushort CRC { get => crc; set => crc = value; }
        public ushort CRCExpected { get => crcExpected; set => crcExpected = value; }
        public byte[] FullCommandData { get => fullCommandData; set => fullCommandData = value; }
        
        /// <summary>
        /// The plain builder always forces EncryptionType to Off, so the frame it produces is never
        /// marked as encrypted.
        /// </summary>
        public virtual byte[] GetNFCByteArray()
        {
            // A null payload is replaced by an empty array, so the length, CRC and append steps
            // below all work on zero bytes.
            if(Data == null)
            {
                Data = new byte[0];
            }
            List<byte> outData = new List<byte>();
            this.EncryptionType = EncryptionType.Off;
            // DTPHandler tests each flag with a bit mask, so OR-ing the enum values gives the
            // control byte.
            byte protocolFormat = (byte)((byte)CommandDirection | (byte)UseSequenceNumber | (byte)EncryptionType | (byte)UseSourceDestinationAddress | (byte)UseTypeOfFrame);
            outData.Add(protocolFormat);
            if(UseTypeOfFrame == UseTypeOfFrame.On)
            {
                // The type-of-frame byte is written as 0.
                outData.Add(0);
            }
            // CommandCode must hold at least two bytes, or the indexing throws.
            outData.Add(CommandCode[0]);
            outData.Add(CommandCode[1]);
            DataLength = (ushort)Data.Length;
            // The ushort is widened to int, so the shifts keep the whole value and the byte cast
            // keeps the low byte. For example, a length of 0x0123 is written as 0x23 and then
            // 0x01.
            outData.Add((byte)(DataLength << 8 >> 8));
            outData.Add((byte)(DataLength >> 8));
            if(UseSourceDestinationAddress == UseSourceDestinationAddress.On)
            {
                // Each address is written low byte first. For example, 0x11223344 becomes 44 33 22
                // 11.
                outData.Add((byte)(SourceAddress << 24 >> 24));
                outData.Add((byte)(SourceAddress << 16 >> 24));
                outData.Add((byte)(SourceAddress << 8 >> 24));
                outData.Add((byte)(SourceAddress >> 24));
                outData.Add((byte)(DestinationAddress << 24 >> 24));
                outData.Add((byte)(DestinationAddress << 16 >> 24));
                outData.Add((byte)(DestinationAddress << 8 >> 24));
                outData.Add((byte)(DestinationAddress >> 24));
            }
            if(UseSequenceNumber == UseSequenceNumber.On)
            {
                if(CommandDirection == CommandDirection.Request)
                {
                    // Random.Next(1, 65535) gives a value from 1 to 65534. Responses send the
                    // SequenceNumber that is already set on the object.
                    SequenceNumber = (ushort)(new Random().Next(1, 65535));
                }
                outData.Add((byte)(SequenceNumber << 8 >> 8));
                outData.Add((byte)(SequenceNumber >> 8));
               
            }
            // The CRC covers the control byte through the sequence number, plus the data. It does
            // not cover the ESC STX / ESC ETX markers or the CRC bytes.
            byte[] crcData = outData.Concat(Data).ToArray();
            CRC = crcData.CRC16();
            if(Data.Length != 0)
            {
                outData.AddRange(Data);
            }
            // The CRC is written low byte first, in the same order DTPHandler reads it.
            outData.Add((byte)(CRC << 8 >> 8));
            outData.Add((byte)(CRC >> 8));

            // STX is inserted first and ESC is then inserted ahead of it, so the frame starts with
            // ESC STX.
            outData.Insert(0, (byte)ControlSequence.STX);
            outData.Insert(0, (byte)ControlSequence.ESC);
            outData.Add((byte)ControlSequence.ESC);
            outData.Add((byte)ControlSequence.ETX);
            return outData.ToArray();
        }


        /// <summary>
        /// Same layout as the plain build. When the control byte marks the frame as encrypted and
        /// data exists, the payload is encrypted after the CRC is taken, so the CRC covers the
        /// plaintext. Data keeps the plaintext, so the frame can be built again.
        /// </summary>
        public virtual byte[] GetNFCByteArray(uint systemId, bool encryptionActive)
        {
            // A null payload becomes empty here as well, which also triggers the encryption reset
            // below.
            if (Data == null)
            {
                Data = new byte[0];
            }
            List<byte> outData = new List<byte>();
            // If encryptionActive is false, EncryptionType keeps whatever value it already had.
            if (encryptionActive)
            {
                this.EncryptionType = EncryptionType.AES128Bit_NFC;
            }
            // An empty payload always clears encryption, so a frame with no data is never marked
            // as encrypted.
            if (Data.Length == 0)
            {
                this.EncryptionType = EncryptionType.Off;
            }
            byte protocolFormat = (byte)((byte)CommandDirection | (byte)UseSequenceNumber | (byte)EncryptionType | (byte)UseSourceDestinationAddress | (byte)UseTypeOfFrame);
            outData.Add(protocolFormat);
            if (UseTypeOfFrame == UseTypeOfFrame.On)
            {
                outData.Add(0);
            }
            outData.Add(CommandCode[0]);
            outData.Add(CommandCode[1]);
            // DataLength is the plaintext length even when the payload is encrypted. The readers
            // in DTPHandler round it up to a multiple of 16. For example, 20 bytes is read back as
            // 32.
            DataLength = (ushort)Data.Length;
            outData.Add((byte)(DataLength << 8 >> 8));
            outData.Add((byte)(DataLength >> 8));
            if (UseSourceDestinationAddress == UseSourceDestinationAddress.On)
            {
                outData.Add((byte)(SourceAddress << 24 >> 24));
                outData.Add((byte)(SourceAddress << 16 >> 24));
                outData.Add((byte)(SourceAddress << 8 >> 24));
                outData.Add((byte)(SourceAddress >> 24));
                outData.Add((byte)(DestinationAddress << 24 >> 24));
                outData.Add((byte)(DestinationAddress << 16 >> 24));
                outData.Add((byte)(DestinationAddress << 8 >> 24));
                outData.Add((byte)(DestinationAddress >> 24));
            }
            if (UseSequenceNumber == UseSequenceNumber.On)
            {
                if (CommandDirection == CommandDirection.Request)
                {
                    SequenceNumber = (ushort)(new Random().Next(1, 65535));
                }
                outData.Add((byte)(SequenceNumber << 8 >> 8));
                outData.Add((byte)(SequenceNumber >> 8));
            }
            byte[] crcData = outData.Concat(Data).ToArray();
            CRC = crcData.CRC16();
            // Any EncryptionType other than Off leads to encryption here, including one already
            // set on the object before this call.
            if(Data.Length != 0 && this.EncryptionType != EncryptionType.Off)
            {
                // The 16-byte IV is built from the 4 bytes of SourceAddress taken twice, then two
                // zero bytes, then the first three BitConverter bytes of systemId taken twice
                // (4+4+2+3+3). The key argument is passed as null.
                var iv = BitConverter.GetBytes(SourceAddress).Concat(BitConverter.GetBytes(SourceAddress)).Concat(new byte[2]).Concat(BitConverter.GetBytes(systemId).Take(3)).Concat(BitConverter.GetBytes(systemId).Take(3)).ToArray();
                outData.AddRange(EncryptionHelper.EncryptArrCBC(Data, null, iv));
            }
            else
            {
                outData.AddRange(Data);
            }
            outData.Add((byte)(CRC << 8 >> 8));
            outData.Add((byte)(CRC >> 8));

            outData.Insert(0, (byte)ControlSequence.STX);
            outData.Insert(0, (byte)ControlSequence.ESC);
            outData.Add((byte)ControlSequence.ESC);
            outData.Add((byte)ControlSequence.ETX);
            return outData.ToArray();
        }
    }
}

/*
 * Builds a fixed event-request frame and splits received byte buffers into DTPCommand objects.
 * FindDTPCommands checks the outer markers, then repeatedly reads the control byte and length
 * field at the head of the remaining bytes to work out the frame's size. It passes that slice to
 * CreateDTPCommand and drops it from the buffer. CreateDTPCommand decodes the flag bits, moves the
 * field offsets to match, reads the fields little-endian, and checks length and CRC only for
 * unencrypted frames. A private helper collapses doubled ESC bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrineVio.NFC.Droid.BO.Exceptions;
using PrineVio.NFC.Droid.BO.Helpers;

namespace PrineVio.NFC.Droid.BO
{
    public class DTPHandler
    { 
        public DTPHandler()
        {
        }

        /// <summary>
        /// The event body is three zero bytes, the event code, the current time as seconds, and the
        /// flags, padded to the 17 bytes that the header declares (0x11). The protocol header is
        /// fixed bytes, not built through DTPCommand.
        /// </summary>
        public byte[] CreateGetEventCommand(BO.Enums.AutoEventCode eventCode, UInt16 eventFlags)
        {
            byte[] endData = new byte[3].Concat(new byte[]{(byte)eventCode}).Concat(DateTime.Now.ToByteArrayAsSeconds(true)).Concat(BitConverter.GetBytes(eventFlags)).ToArray().PadRight(17, (byte)0x00);
            // Read with the offsets CreateDTPCommand uses, this header is: control byte 0x00 (no
            // optional fields), command code 0x10 0x01, and length 0x11 0x00, which is 17
            // little-endian.
            byte[] protocolData = new byte[] { 0x00, 0x10, 0x01, 0x11, 0x00 }.Concat(endData).ToArray();
            // The CRC covers the header and body but not the markers, the same coverage the
            // DTPCommand builders use.
            byte[] crc = BitConverter.GetBytes(protocolData.CRC16());

            return new byte[0].Concat(new byte[] { (byte)ControlSequence.ESC, (byte)ControlSequence.STX }).Concat(protocolData).Concat(crc).Concat(new byte[] { (byte)ControlSequence.ESC, (byte)ControlSequence.ETX }).ToArray();
        }

        /// <summary>
        /// Each ESC ESC pair becomes a single ESC, while ESC followed by any other byte keeps both
        /// bytes. Resetting previousByte means a third ESC starts a new pair. For example, ESC ESC
        /// ESC ESC becomes ESC ESC.
        /// </summary>
        private static byte[] RemoveOE3ByteStuffing(byte[] data)
        {
            // Null and empty input are returned unchanged.
            if (data == null || data.Length == 0)
                return data;

            List<byte> outData = new List<byte>();

            byte previousByte = 0;
            byte currentByte = 0;

            for (int i = 0; i < data.Length; i++) {
                currentByte = data[i];
                if (previousByte != (byte)ControlSequence.ESC) {
                    outData.Add(currentByte);
                    previousByte = currentByte;
                    continue;
                }
                if (currentByte != (byte)ControlSequence.ESC) {
                    outData.Add(currentByte);
                    previousByte = currentByte;
                } else {
                    // drop the 2nd 1B
                    previousByte = 0;
                }
            }
            return outData.ToArray();
        }

        public IList<DTPCommand> FindDTPCommands(byte[] data)
        {
            List<DTPCommand> commands = new List<DTPCommand>();
            // Null input, input shorter than 11 bytes, or a wrong first or last marker all throw
            // InvalidLengthException. Only the start and end of the whole buffer are checked, not
            // the markers of each frame inside it.
            if (data == null || data.Length < DTPCommand.MinimumCommandLength ||
                    (data[0] != (byte)ControlSequence.ESC || data[1] != (byte)ControlSequence.STX || data[data.Length-2] != (byte)ControlSequence.ESC || data[data.Length-1] != (byte)ControlSequence.ETX)) {
                throw new InvalidLengthException();
            }
            // Find command starts and ends
            while (data.Length >= DTPCommand.MinimumCommandLength) {
                //possible dataframe
                int byteOfFirstDataLength = 5; //wo typeframe
                byte protocolFormat = data[2];
                // The length field follows ESC STX, the control byte and the command code, at
                // offset 5. A type-of-frame byte pushes it to offset 6.
                if ((protocolFormat & (byte)UseTypeOfFrame.On) == (byte)UseTypeOfFrame.On) {
                    byteOfFirstDataLength = 6; //with typeframe
                }
                byte noToAdd = 0;
                if ((protocolFormat & (byte)UseSourceDestinationAddress.On) == (byte)UseSourceDestinationAddress.On) {
                    // Bit 0x40 means eight bytes of source and destination addresses.
                    noToAdd = 8;
                }
                if ((protocolFormat & (byte)UseSequenceNumber.On) == (byte)UseSequenceNumber.On) {
                    // Bit 0x02 means a two-byte sequence number after the addresses.
                    noToAdd += 2;
                }
                UInt16 dataLength = BitConverter.ToUInt16(data.Skip(byteOfFirstDataLength).Take(2).ToArray(), 0);
                // When IsBitSet reports bit 4 or 5, the length is rounded up to a multiple of 16
                // with ((n-1)|0xF)+1. For example, 20 becomes 19|15=31, plus 1 gives 32. A value
                // of 16 stays 16, and 0 stays 0.
                if(protocolFormat.IsBitSet(4) || protocolFormat.IsBitSet(5)) {
                    dataLength = (ushort)(((dataLength - 1) | 0xf) + 1);
                }

                // Frame size is the header through the length field, plus addresses and sequence
                // number, plus data, plus 4 for the CRC and the end marker.
                var command = data.Take(byteOfFirstDataLength + 2 + noToAdd + dataLength + 4).ToArray();
                commands.Add(CreateDTPCommand(command));
                // Moves past the consumed frame, so the next pass starts at the following frame's
                // ESC STX.
                data = data.Skip(command.Length).ToArray();
            }
            return commands;
        }
        
        /// <summary>
        /// The starting offsets assume every optional field is present, counted from ESC STX. Each
        /// absent field then shifts the later offsets back. For example, with no type byte, no
        /// addresses and a sequence number, dataStart goes 18 → 17 → 9: ESC STX, control, code (2),
        /// length (2) and sequence (2) occupy indices 0–8.
        /// </summary>
        public DTPCommand CreateDTPCommand(byte[] data)
        {
            DTPCommand command;
            int dataLengthStart = 6,
                commandCodeStart = 4, 
                sourceAddressStart = 8, 
                destinationAddressStart = 12,
                sequenceNumberStart = 16,
                dataStart = 18,
                minimumValueForCRCCheck = 5;
            // minimumValueForCRCCheck counts the header bytes the CRC covers, starting at the
            // control byte: 5 (control, code, length), plus 1 for a type byte, 8 for addresses and
            // 2 for a sequence number.
            byte[] dataForCrc = new byte[0];


            command = new DTPCommand();
            command.FullCommandData = data;

            //get protocolFormat
            command.ProtocolFormat = data[2];

            // The direction is Request unless the Response bit is set.
            command.CommandDirection = CommandDirection.Request;
            if ((command.ProtocolFormat & (byte)CommandDirection.Response) == (byte)CommandDirection.Response)
            {
                command.CommandDirection = CommandDirection.Response;
            }

            command.UseSequenceNumber = UseSequenceNumber.Off;
            if ((command.ProtocolFormat & (byte)UseSequenceNumber.On) == (byte)UseSequenceNumber.On)
            {
                command.UseSequenceNumber = UseSequenceNumber.On;
            }

            command.UseSourceDestinationAddress = UseSourceDestinationAddress.Off;
            if((command.ProtocolFormat & (byte)UseSourceDestinationAddress.On) == (byte)UseSourceDestinationAddress.On)
            {
                command.UseSourceDestinationAddress = UseSourceDestinationAddress.On;
            }

            command.UseTypeOfFrame = UseTypeOfFrame.Off;
            if((command.ProtocolFormat & (byte)UseTypeOfFrame.On) == (byte)UseTypeOfFrame.On)
            {
                command.UseTypeOfFrame = UseTypeOfFrame.On;
            }
            if(command.UseTypeOfFrame == UseTypeOfFrame.Off)
            {
                dataLengthStart--;
                commandCodeStart--;
                sourceAddressStart--;
                destinationAddressStart--;
                sequenceNumberStart--;
                dataStart--;
            }
            else
            {
                command.TypeOfFrame = data[3];
                minimumValueForCRCCheck++;
            }

            command.EncryptionType = EncryptionType.Off;
            if ((command.ProtocolFormat & (byte)EncryptionType.AES128Bit) == (byte)EncryptionType.AES128Bit)
            {
                command.EncryptionType = EncryptionType.AES128Bit;
            }
            // If both encryption tests match, AES128Bit_NFC is kept because it is assigned last.
            if ((command.ProtocolFormat & (byte)EncryptionType.AES128Bit_NFC) == (byte)EncryptionType.AES128Bit_NFC)
            {
                command.EncryptionType = EncryptionType.AES128Bit_NFC;
            }

            //get commandCode
            command.CommandCode = data.Skip(commandCodeStart).Take(2).ToArray();
            //get dataLength
            command.DataLength = (UInt16)(data[dataLengthStart] + (data[dataLengthStart + 1] << 8) );
            //get addresses (optional)
            if (command.UseSourceDestinationAddress == UseSourceDestinationAddress.On)
            {
                command.SourceAddress = (UInt32)((data[sourceAddressStart]) | (data[sourceAddressStart + 1] << 8) | (data[sourceAddressStart + 2] << 16) | (data[sourceAddressStart + 3] << 24));
                command.DestinationAddress = (UInt32)((data[destinationAddressStart]) | (data[destinationAddressStart + 1] << 8) | (data[destinationAddressStart + 2] << 16) | (data[destinationAddressStart + 3] << 24));
                minimumValueForCRCCheck += 8;
            }
            else
            {
                // Without addresses, the sequence-number and data offsets move back by 8.
                sequenceNumberStart -= 8;
                dataStart -= 8;
            }
            if(command.UseSequenceNumber == UseSequenceNumber.On)
            {  
                command.SequenceNumber =(UInt16)(data[sequenceNumberStart] | (data[sequenceNumberStart + 1] << 8));
                minimumValueForCRCCheck += 2;
            }
            else
            {
                sequenceNumberStart -= 2;
                dataStart -= 2;
            }
            // The CRC sits in the two bytes just before ESC ETX, low byte first.
            command.CRC =(UInt16) (data[data.Length - 4] | (data[data.Length - 3] << 8));
            int dataLength = command.DataLength;
            if(command.EncryptionType != EncryptionType.Off)
            {
                // Encrypted payloads are read rounded up to 16 bytes, matching the size
                // FindDTPCommands used, and are stored as ciphertext without decryption.
                dataLength = ((command.DataLength - 1) | 0xf) + 1;
            }
            command.Data = data.Skip(dataStart).Take(dataLength).ToArray();

            // Encrypted frames skip both checks below. For unencrypted frames, a short slice gives
            // fewer data bytes than DataLength and throws InvalidLengthException, and a CRC
            // mismatch throws InvalidCrcException.
            if (command.EncryptionType == EncryptionType.Off)
            {
                if (command.DataLength != command.Data.Length)
                {
                    throw new InvalidLengthException();
                }
                // Skip(2) drops ESC STX, so the CRC input starts at the control byte, the same
                // point the builders start from.
                dataForCrc = data.Skip(2).Take(minimumValueForCRCCheck).Concat(command.Data).ToArray();
                command.CRCExpected = dataForCrc.CRC16();
                if (command.CRCExpected != command.CRC)
                {
                    throw new InvalidCrcException();
                }
            }
            return command;
        }
    }
}

/*
 * Builds the byte frames of device commands, with one helper per command. Each helper fills a
 * DTPCommand with a two-byte command code, the request direction, sequence number, address and
 * frame-type options switched off, and optional data, then returns the bytes from GetNFCByteArray.
 * Subclasses implement CreateTeleControlCommand and concatenate the helpers' outputs into one
 * payload. The helpers keep no state, so they can be called in any order and repeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Helpers;
using PrineVio.NFC.Droid.BO.Retail;

internal abstract class DtpCommandBase
{
    internal abstract byte[] CreateTeleControlCommand(Shipment shipment, uint slId);

    protected DtpCommandBase() { }

    // 11 0B; device information
    protected byte[] BuildDeviceInfoCommand()
    {
        // Fixed 11-byte payload; this command takes no caller data.
        var dtpCommand = new DTPCommand
        {
            CommandCode = new byte[] { 0x11, 0x0B },
            CommandDirection = CommandDirection.Request,
            UseSequenceNumber = UseSequenceNumber.Off,
            UseSourceDestinationAddress = UseSourceDestinationAddress.Off,
            UseTypeOfFrame = UseTypeOfFrame.Off,
            Data = new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }
        };

        return dtpCommand.GetNFCByteArray();
    }

    // 11 0D; status
    protected byte[] BuildStatusCommand()
    {
        // Shares command code 11 0D with BuildPinCommand; the data differs, starting 00 02 here
        // and 00 01 there.
        var dtpCommand = new DTPCommand
        {
            CommandCode = new byte[] { 0x11, 0x0D },
            CommandDirection = CommandDirection.Request,
            UseSequenceNumber = UseSequenceNumber.Off,
            UseSourceDestinationAddress = UseSourceDestinationAddress.Off,
            UseTypeOfFrame = UseTypeOfFrame.Off,
            Data = new byte[] { 0x00, 0x02 }
        };

        return dtpCommand.GetNFCByteArray();
    }

    // one pin command per pin code
    protected byte[] BuildPinCodesCommand(IEnumerable<ulong?> pinCodes)
    {
        // Null or empty input gives no bytes, so the caller can append the result unconditionally;
        // the sequence is enumerated once by Count and again by the loop.
        if (pinCodes == null || pinCodes.Count() == 0)
            return new byte[0];

        IEnumerable<byte> commands = new List<byte>();

        foreach (var pin in pinCodes)
        {
            // pin.Value throws InvalidOperationException for a null element, so callers pass only
            // pins with values.
            var pinValue = pin.Value;

            // One complete frame per pin, appended back to back, so two pins give two 11 0D
            // frames.
            commands = commands.Concat(BuildPinCommand(pinValue));
        }

        return commands.ToArray();
    }

    // 11 0D; single pin code
    protected byte[] BuildPinCommand(ulong pin)
    {
        byte options = 0;
        // Bits 0 and 1 of options map to bits 0x40 and 0x80 of the flags byte.
        var flags = (byte)((Extensions.IsBitSet(options, 0) ? 0x40 : 0) | (Extensions.IsBitSet(options, 1) ? 0x80 : 0));

        // Data is 15 bytes: 00 01, the eight pin bytes from BitConverter in the platform's byte
        // order (see BitConverter.IsLittleEndian), the flags byte, then four 0xFF bytes.
        var data = new byte[] { 0x00, 0x01 }
            .Concat(BitConverter.GetBytes(pin))
            .Concat(new byte[] { flags })
            .Concat(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF })
            .ToArray();

        var dtpCommand = new DTPCommand
        {
            CommandCode = new byte[] { 0x11, 0x0D },
            CommandDirection = CommandDirection.Request,
            UseSequenceNumber = UseSequenceNumber.Off,
            UseSourceDestinationAddress = UseSourceDestinationAddress.Off,
            UseTypeOfFrame = UseTypeOfFrame.Off,
            Data = data
        };

        return dtpCommand.GetNFCByteArray();
    }

    // 11 18; pin codes, always three slots
    protected byte[] BuildPinCodesCommand(IEnumerable<string> pinCodes)
    {
        if (pinCodes == null || pinCodes.Count() == 0)
            return new byte[0];

        // Data starts with one 0x00 byte, followed by slots, each made of a marker byte, the
        // converted PIN bytes and four zero reserved bytes.
        var pins = new List<byte> { 0x00 };
        var length = 3;

        foreach (var pin in pinCodes)
        {
            // length counts free slots; with more than three pins it goes negative, every pin is
            // still written and no filler follows.
            length--;

            var pinByte = pin.ToSecoloPINCode();
            var reserved = new byte[4];

            pins = pins.Concat(new byte[] { 0x04 })
                        .Concat(pinByte)
                        .Concat(reserved)
                        .ToList();
        }

        // Unused slots get marker 0x00 and the conversion of an empty string, so one pin yields
        // one 0x04 slot and two filler slots.
        while (length > 0)
        {
            length--;

            var pinByte = string.Empty.ToSecoloPINCode();
            var reserved = new byte[4];

            pins = pins.Concat(new byte[] { 0x00 })
                        .Concat(pinByte)
                        .Concat(reserved)
                        .ToList();
        }

        var dtpCommand = new DTPCommand
        {
            CommandCode = new byte[] { 0x11, 0x18 },
            CommandDirection = CommandDirection.Request,
            UseSequenceNumber = UseSequenceNumber.Off,
            UseSourceDestinationAddress = UseSourceDestinationAddress.Off,
            UseTypeOfFrame = UseTypeOfFrame.Off,
            Data = pins.ToArray()
        };

        return dtpCommand.GetNFCByteArray();
    }

    // 11 11; working mode
    protected byte[] BuildWorkingModeCommand(WorkingMode workingMode)
    {
        byte m1 = 0x00;

        // Standard, Emptied and Neutral each get their own third data byte; any other mode leaves
        // m1 at 0x00.
        switch (workingMode)
        {
            case WorkingMode.Standard:
                m1 = 0xFF;
                break;
            case WorkingMode.Emptied:
                m1 = 0x1E;
                break;
            case WorkingMode.Neutral:
                m1 = 0xDE;
                break;
        }

        // The mode's numeric value goes in the second data byte and m1 in the third, and twelve
        // zero bytes complete the 15.
        var dtpCommand = new DTPCommand
        {
            CommandCode = new byte[] { 0x11, 0x11 },
            CommandDirection = CommandDirection.Request,
            UseSequenceNumber = UseSequenceNumber.Off,
            UseSourceDestinationAddress = UseSourceDestinationAddress.Off,
            UseTypeOfFrame = UseTypeOfFrame.Off,
            Data = new byte[] { 0x00, (byte)workingMode, m1, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }
        };

        return dtpCommand.GetNFCByteArray();
    }

    // 11 10; time stamp
    protected byte[] BuildTimeSyncCommand()
    {
        // DateTime.Now reads local time; the data is a 0x00 byte followed by the bytes
        // ToByteArrayAsSeconds returns for it.
        var time = DateTime.Now;
        var utc = new byte[] { 0x00 }.Concat(time.ToByteArrayAsSeconds(true)).ToArray();
        var dtpCommand = new DTPCommand
        {
            CommandCode = new byte[] { 0x11, 0x10 },
            CommandDirection = CommandDirection.Request,
            UseSequenceNumber = UseSequenceNumber.Off,
            UseSourceDestinationAddress = UseSourceDestinationAddress.Off,
            UseTypeOfFrame = UseTypeOfFrame.Off,
            Data = utc
        };

        return dtpCommand.GetNFCByteArray();
    }

    // 02 00
    protected byte[] BuildInitCommand()
    {
        // Unlike the other helpers, no Data is assigned here.
        var dtpCommand = new DTPCommand
        {
            CommandCode = new byte[] { 0x02, 0x00 },
            CommandDirection = CommandDirection.Request,
            UseSequenceNumber = UseSequenceNumber.Off,
            UseSourceDestinationAddress = UseSourceDestinationAddress.Off,
            UseTypeOfFrame = UseTypeOfFrame.Off
        };

        return dtpCommand.GetNFCByteArray();
    }
}

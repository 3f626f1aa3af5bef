/*
 * Reads three 16-bit values from the first six bytes of a parsed command's data, at offsets 0, 2
 * and 4. Each value is decoded in BitConverter's byte order, which is low byte first on
 * little-endian platforms.
 */
using System;
using System.Linq;
namespace PrineVio.NFC.Droid.BO
{
    public class GetIdentCommand
    {
        private UInt16 deviceType;
        private UInt16 hardwareVersion;
        private UInt16 softwareVersion;
        public GetIdentCommand(DTPCommand command)
        {
            // If Data holds fewer than six bytes, the slice passed to ToUInt16 is too short and
            // the call throws. Null Data throws at Take.
            this.DeviceType = BitConverter.ToUInt16(command.Data.Take(2).ToArray(), 0);
            this.HardwareVersion = BitConverter.ToUInt16(command.Data.Skip(2).Take(2).ToArray(), 0); 
            this.SoftwareVersion = BitConverter.ToUInt16(command.Data.Skip(4).Take(2).ToArray(), 0);

        }

        public UInt16 DeviceType { get => deviceType; set => deviceType = value; }
        public UInt16 HardwareVersion { get => hardwareVersion; set => hardwareVersion = value; }
        public UInt16 SoftwareVersion { get => softwareVersion; set => softwareVersion = value; }
    }
}

namespace PrineVio.NFC.Droid.BO
{
    /// <summary>
    /// Values are sent as one byte; 0x0A is not defined here, and any code not listed should map to
    /// Unknown (0xFF).
    /// </summary>
    public enum SessionType : byte
    {
        /// <summary>
        /// This session type is available if UHF module have open lid and find container
        /// </summary>
        DataCarrier = 0x00,
        /// <summary>
        /// This session type is available if UHF module have closed the lid and find container
        /// </summary>
        Marker = 0x01,
        PINCode = 0x02,
        Beacon = 0x03,
        /// <summary>
        /// This session type is available if NFC module have find a key in nfc range
        /// </summary>
        KeyPress = 0x04,
        AutoStart = 0x05,
        Alarm = 0x06,
        Startup = 0x07,
        Bootloader = 0x08,
        Wait = 0x09,
        Locked = 0x0B,
        CheckHostAvailable = 0xC,
        NFCWakeup = 0x0D,
        Unknown = 0xff
    }
}

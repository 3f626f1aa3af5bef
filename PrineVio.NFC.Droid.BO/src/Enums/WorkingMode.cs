using PrineVio.NFC.Droid.Utilities;

namespace PrineVio.NFC.Droid.BO.Enums
{
    /// <summary>
    /// Sent as a byte; Undefined uses 0xFF, outside the 0x00 to 0x05 range of real modes.
    /// </summary>
    public enum WorkingMode : byte
    {
        Production = 0x00,
        /// <summary>
        /// In this work mode secolo unregister locks and call's shipment controller to given on command 
        /// </summary>
        Standard = 0x01,
        /// <summary>
        /// In this work mode secolo unregister locks and call's shipment controller to given on command 
        /// </summary>
        Assigned = 0x02,
        Neutral = 0x03,
        Sealed = 0x04,
        Emptied = 0x05,
        Undefined = 0xff
    }
}

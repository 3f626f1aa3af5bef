/*
 * Encryption modes stored as one byte, stepping by 0x10 from Off.
 */
using PrineVio.NFC.Droid.Utilities;

namespace PrineVio.NFC.Droid.BO
{
    public enum EncryptionType : byte
    {
        Off = 0x00,
        AES128Bit = 0x10,
        AES128Bit_NFC = 0x20,
        TBD3 = 0x30,
    }
}

/*
 * On sets only bit 1 (0x02) of a byte; Off is zero.
 */
namespace PrineVio.NFC.Droid.BO
{
    public enum UseSequenceNumber : byte
    {
        Off = 0x00,
        On = 0x02
    }
}

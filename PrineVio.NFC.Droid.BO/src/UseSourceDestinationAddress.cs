/*
 * On sets only bit 6 (0x40) of a byte; Off is zero.
 */
namespace PrineVio.NFC.Droid.BO
{
    public enum UseSourceDestinationAddress : byte
    {
        Off = 0x00,
        On = 0x40
    }
}

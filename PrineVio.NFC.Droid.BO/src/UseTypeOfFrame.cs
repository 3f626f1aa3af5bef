/*
 * On sets only the top bit (0x80) of a byte; Off is zero.
 */
namespace PrineVio.NFC.Droid.BO
{
    public enum UseTypeOfFrame : byte
    {
        Off = 0x00,
        On = 0x80,
    }
}

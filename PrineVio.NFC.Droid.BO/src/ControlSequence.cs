/*
 * Byte values of the ASCII ESC, STX and ETX control characters.
 */
namespace PrineVio.NFC.Droid.BO
{
    public enum ControlSequence : byte
    {
        ESC = 0x1b,
        STX = 0x02,
        ETX = 0x03
    }
}

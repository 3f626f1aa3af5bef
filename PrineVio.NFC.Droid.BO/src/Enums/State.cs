/*
 * States stored as one byte, from 0x00 Unregistered to 0x05 Emptied.
 */
namespace PrineVio.NFC.Droid.BO.Enums
{
    public enum State : byte
    {
        Unregistered = 0x00,
        Verified = 0x01,
        PreSubmitted = 0x02,
        Submitted = 0x03,
        PickedUp = 0x04,
        Emptied = 0x05
    }
}

namespace PrineVio.NFC.Droid.BO
{
    /// <summary>
    /// The direction is sent as one byte, so these values must stay fixed.
    /// </summary>
    public enum CommandDirection : byte
    {
        Request = 0x00,     //DATA from Handheld to SECOLO
        Response = 0x01
    }
}

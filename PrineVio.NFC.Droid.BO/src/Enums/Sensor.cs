namespace PrineVio.NFC.Droid.BO.Enums
{
    /// <summary>
    /// How a container is recognised: by its security lock (the default) or by a barcode.
    /// </summary>
    public enum Sensor
    {
        Default,
        Barcode
    }
}

/*
 * Three shipment stages, prepare, ready and return, numbered 0 to 2.
 */
namespace PrineVio.NFC.Droid.BO.Enums
{
    public enum ShipmentState
    {
        Prepare,
        Ready,
        Return
    }
}

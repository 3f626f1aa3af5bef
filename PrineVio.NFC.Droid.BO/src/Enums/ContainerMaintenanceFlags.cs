/*
 * Container maintenance conditions stored as a ushort, numbered 0 to 5 in order.
 */
namespace PrineVio.NFC.Droid.BO.Enums
{
    public enum ContainerMaintenanceFlags : ushort
    {
        Registered, 
        Unregistered,
        UHFNotWorking,
        NFCNotWorking,
        BodyDamaged ,
        LidDamaged 
    }
}

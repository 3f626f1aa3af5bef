/*
 * License states, including when too many handhelds are registered.
 */
namespace PrineVio.NFC.Droid.BO.Enums
{
    public enum LicenseStatus
    {
        Unlicensed,
        Active,
        Expired,
        HandheldsRegistrationLimitExceeded
    }
}

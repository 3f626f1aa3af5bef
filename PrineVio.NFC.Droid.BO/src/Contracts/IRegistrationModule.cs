/*
 * Contract for a component that checks registration and returns a record.
 */
namespace PrineVio.NFC.Droid.BO.Contracts
{
    public interface IRegistrationModule
    {
        IRegistrationModel CheckRegistration();
        
    }
}

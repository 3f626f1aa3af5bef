/*
 * Public entry point that builds a chain of two registration sources and asks it for the current
 * registration. The constructor creates one StringEncryptor and shares it between a
 * FileRegistrationSource and a RegistrationSender, then attaches the sender as the file source's
 * parent. CheckRegistration asks the file source for a registration and passes that registration's
 * EncryptedData to WriteStoredData before returning it.
 */
using BRIDALIA.Loggers;
using PrineVio.NFC.Droid.BO.Contracts;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.Registration.Models;
using Newtonsoft.Json;

namespace PrineVio.Registration
{
    public class RegistrationModule : IRegistrationModule
    {
        #region Properties

        /// <summary>
        /// This is the head of the chain and is assigned only in InitializeObjects, which the
        /// constructor calls.
        /// </summary>
        private RegistrationSource _licenseHolder;

        #endregion


        #region Constructors

        public RegistrationModule(string systemId, string installationId, string handheldUid, string repositoryUri, string serviceEndpoint)
        {
            InitializeObjects(systemId, installationId, handheldUid, repositoryUri, serviceEndpoint);
        }

        #endregion


        #region Public Methods

        public IRegistrationModel CheckRegistration()
        {
            var registrationModel = _licenseHolder.GetRegistration();

            // The null-conditional operator means a null registration passes null to
            // WriteStoredData instead of throwing here.
            _licenseHolder.WriteStoredData(registrationModel?.EncryptedData);

            return registrationModel;
        }

        #endregion


        #region Private Methods

        private void InitializeObjects(string systemId, string installationId, string handheldUid, string repositoryUri, string serviceEndpoint)
        {
            var cryptographyProvider = new StringEncryptor();

            _licenseHolder = new FileRegistrationSource(systemId, installationId, handheldUid, repositoryUri, cryptographyProvider);

            // SetParent runs after the file source exists, so the sender is attached to an object
            // that is already built.
            _licenseHolder.SetParent(new RegistrationSender(systemId, installationId, handheldUid, serviceEndpoint, cryptographyProvider));
        }

        #endregion
    }
}

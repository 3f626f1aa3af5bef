/*
 * Shape of a registration record: system, installation and handheld identifiers, license status,
 * next sync time and an encrypted data string.
 */
using System;

namespace PrineVio.NFC.Droid.BO.Contracts
{
    public interface IRegistrationModel
    {
        string SystemId { get; set; }
        string InstallationId { get; set; }
        string HandheldUid { get; set; }

        PrineVio.NFC.Droid.BO.Enums.LicenseStatus Status { get; set; }
        DateTime NextSync { get; set; }
        string EncryptedData { get; set; }
        
    }
}

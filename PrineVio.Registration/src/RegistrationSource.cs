/*
 * Loads a stored registration, checks it, and falls back along a chain of sources. A subclass
 * supplies the stored JSON text through ReadStoredData. GetRegistration parses that text and
 * decrypts its Data field with the ICipher passed in. If the result is missing, expired or bound
 * to other identifiers, it asks the parent set through SetParent. The expired flag is static, so
 * every source shares it.
 */
using PrineVio.Registration.Models;
using System;
using System.Net;

internal abstract class RegistrationSource
{
    protected RegistrationSource parent;

    protected readonly ICipher provider;

    private readonly string expectedSystemId;

    private readonly string expectedInstallationId;

    private readonly string expectedHandheldUid;

    /// <summary>
    /// Holds the last value computed by IsExpired in any instance; LoadRegistration reads it when a
    /// WebException is caught.
    /// </summary>
    private static bool isExpired;

    internal RegistrationSource(ICipher cipher, string systemId, string installationId, string handheldUid)
    {
        provider = cipher;
        expectedSystemId = systemId;
        expectedHandheldUid = handheldUid;
        expectedInstallationId = installationId;
    }

    protected abstract string ReadStoredData();
    internal virtual void WriteStoredData(string encryptedData)
    {
    }

    internal void SetParent(RegistrationSource source)
    {
        parent = source;
    }

    internal RegistrationModel GetRegistration()
    {
        var flag = null as RegistrationModel;
        flag = LoadRegistration();
        // Short-circuit order matters: IsExpired runs only for a loaded model and updates the
        // shared flag, and the identity check runs only when that model is not expired.
        if (flag == null || IsExpired(flag) || HasIdentityMismatch(flag))
        {
            if (parent != null)
            {
                flag = parent.GetRegistration();
            }
        }
        return flag;
    }

    private bool HasIdentityMismatch(RegistrationModel model)
    {
        var result = false;
        // A mismatch counts only once NextSync has passed in local time and at least one of the
        // three identifiers differs from those given to the constructor.
        if (model.NextSync < DateTime.Now && (model.SystemId != expectedSystemId || model.HandheldUid != expectedHandheldUid || model.InstallationId != expectedInstallationId))
        {
            result = true;
        }
        return result;
    }

    protected string DecryptField(string value)
    {
        var text = string.Empty;
        if (!string.IsNullOrEmpty(value))
        {
            text = provider.Decrypt(value);
        }
        return text;
    }

    private RegistrationModel LoadRegistration()
    {
        var registrationModel = null as RegistrationModel;
        try
        {
            var text = ReadStoredData();
            if (!string.IsNullOrWhiteSpace(text) && !string.IsNullOrWhiteSpace(text))
            {
                var registrationResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<RegistrationResponse>(text);
                if (registrationResponse != null)
                {
                    switch (registrationResponse.Status)
                    {
                        case Status.Success:
                            var text2 = DecryptField(registrationResponse.Data);
                            if (!string.IsNullOrEmpty(text2))
                            {
                                registrationModel = Newtonsoft.Json.JsonConvert.DeserializeObject<RegistrationModel>(text2);
                                // Keeps the raw stored JSON on the model rather than the decrypted
                                // text.
                                registrationModel.EncryptedData = text;
                            }
                            break;
                        case Status.Failed:
                            // Failed and Error responses throw an exception carrying the response
                            // message. The catch below rethrows it, so GetRegistration does not
                            // fall back to the parent.
                            throw new Exception(registrationResponse.Message);
                        case Status.Error:
                            throw new Exception(registrationResponse.Message);
                        default:
                            throw new NotImplementedException();
                    }
                }
            }
        }
        catch (WebException)
        {
            // A WebException is swallowed, which makes this source return null and defer to its
            // parent, unless the shared expired flag is already set.
            if (isExpired)
            {
                throw new PrineVio.NFC.Droid.BO.Exceptions.RegistrationExpiredException();
            }
        }
        catch (Exception)
        {
            throw;
        }
        return registrationModel;
    }

    private bool IsExpired(RegistrationModel model)
    {
        // Expired means any status other than Active, or a NextSync at or before the current UTC
        // time.
        isExpired = (model.Status != PrineVio.NFC.Droid.BO.Enums.LicenseStatus.Active || model.NextSync <= DateTime.UtcNow);
        return isExpired;
    }
}

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Resources;
using System.Globalization;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
internal sealed class LocalizedStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;
    internal LocalizedStrings()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
            resourceManager = new ResourceManager("PrineVio.NFC.Droid.App.ac", typeof(LocalizedStrings).Assembly);
        return resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo value)
    {
        resourceCulture = value;
    }

    internal static string GetContainerTransmittedText()
    {
        return GetResourceManager().GetString("CannotBlockReader", resourceCulture);
    }

    internal static string GetResourceText02()
    {
        return GetResourceManager().GetString("CannotSendAPDUError", resourceCulture);
    }

    internal static string GetInvalidArgumentText()
    {
        return GetResourceManager().GetString("EAccessTokenExpiredError", resourceCulture);
    }

    internal static string GetCommunicationFailedText()
    {
        return GetResourceManager().GetString("EAccessTokenExpiredMessage", resourceCulture);
    }

    internal static string GetContainerAlreadyRegisteredText()
    {
        return GetResourceManager().GetString("EAlreadyDonatedError", resourceCulture);
    }

    internal static string GetContainerNotFoundText()
    {
        return GetResourceManager().GetString("EAlreadyDonatedMessage", resourceCulture);
    }

    internal static string GetContainerNotRegisteredText()
    {
        return GetResourceManager().GetString("EDataFileNotFoundError", resourceCulture);
    }

    internal static string GetContainerNotSubmittedText()
    {
        return GetResourceManager().GetString("EDataFileNotFoundMessage", resourceCulture);
    }

    internal static string GetContainerNotVerifiedText()
    {
        return GetResourceManager().GetString("EEncDecFileError", resourceCulture);
    }

    internal static string GetContainerPickupNotCorrectableText()
    {
        return GetResourceManager().GetString("EEncDecFileMessage", resourceCulture);
    }

    internal static string GetContainerSubmissionNotCorrectableText()
    {
        return GetResourceManager().GetString("EExceedBloodBagVolumeError", resourceCulture);
    }

    internal static string GetEquipmentNotFoundText()
    {
        return GetResourceManager().GetString("EExceedBloodBagVolumeMessage", resourceCulture);
    }

    internal static string GetInvalidCrcText()
    {
        return GetResourceManager().GetString("EInvalidAuthService", resourceCulture);
    }

    internal static string GetInvalidDataCrcText()
    {
        return GetResourceManager().GetString("EInvalidBarcodeError", resourceCulture);
    }

    internal static string GetInvalidLengthText()
    {
        return GetResourceManager().GetString("EInvalidBarcodeMessage", resourceCulture);
    }

    internal static string GetInvalidOperationText()
    {
        return GetResourceManager().GetString("EInvalidDataBackendError", resourceCulture);
    }

    internal static string GetInvalidSystemIdText()
    {
        return GetResourceManager().GetString("EInvalidDataBackendMessage", resourceCulture);
    }

    internal static string GetNfcNotSupportedText()
    {
        return GetResourceManager().GetString("EInvalidDataIDTokenError", resourceCulture);
    }

    internal static string GetSLIdMismatchText()
    {
        return GetResourceManager().GetString("EInvalidDataIDTokenMessage", resourceCulture);
    }

    internal static string GetUnlicensedText()
    {
        return GetResourceManager().GetString("EInvalidDataTicketTokenError", resourceCulture);
    }

    internal static string GetResourceText21()
    {
        return GetResourceManager().GetString("EInvalidDataTicketTokenMessage", resourceCulture);
    }

    internal static string GetTransmissionFailedText()
    {
        return GetResourceManager().GetString("EInvalidDeviceNameError", resourceCulture);
    }

    internal static string GetRegistrationExpiredText()
    {
        return GetResourceManager().GetString("EInvalidDeviceNameMessage", resourceCulture);
    }

    internal static string GetRegistrationLimitExceededText()
    {
        return GetResourceManager().GetString("EInvalidDeviceNameMessage2", resourceCulture);
    }

    internal static string GetResourceText25()
    {
        return GetResourceManager().GetString("EInvalidDeviceRestApiVersionError", resourceCulture);
    }

    internal static string GetResourceText26()
    {
        return GetResourceManager().GetString("EInvalidDeviceRestApiVersionErrorMessage", resourceCulture);
    }

    internal static string GetResourceText27()
    {
        return GetResourceManager().GetString("EInvalidSecurityTokenError", resourceCulture);
    }

    internal static string GetResourceText28()
    {
        return GetResourceManager().GetString("EInvalidSecurityTokenError2", resourceCulture);
    }

    internal static string GetResourceText29()
    {
        return GetResourceManager().GetString("EInvalidSecurityTokenMessage", resourceCulture);
    }

    internal static string GetResourceText30()
    {
        return GetResourceManager().GetString("ERegisterRequestTimeoutMessage", resourceCulture);
    }

    internal static string GetResourceText31()
    {
        return GetResourceManager().GetString("EServerErrorMessage", resourceCulture);
    }

    internal static string GetResourceText32()
    {
        return GetResourceManager().GetString("EServerMaintenanceMessage", resourceCulture);
    }
}

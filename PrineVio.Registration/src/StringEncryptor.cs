/// <summary>
/// Implements ICipher by passing Decrypt and Encrypt straight to the CryptoHelpers text routines,
/// which use the shared text key.
/// </summary>
internal sealed class StringEncryptor : ICipher
{
    #region Public Methods

    public string Decrypt(string value)
    {
        return CryptoHelpers.DecryptText(value);
    }

    public string Encrypt(string value)
    {
        return CryptoHelpers.EncryptText(value);
    }

    #endregion
}

/// <summary>
/// Contract for turning a string into an encrypted form and back again.
/// </summary>
internal interface ICipher
{
    string Decrypt(string value);

    string Encrypt(string value);
}

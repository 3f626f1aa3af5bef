/*
 * Holds the AES (Rijndael) routines that the registration code uses, along with the byte and hex
 * conversions they need. Each key is built from a StringResources string on first use and kept in
 * a static field, so later calls reuse it. EncryptText and DecryptText turn a string into a hex
 * string and back, using one text key whose reversed bytes serve as the IV. The byte-array pairs
 * take an IV from the caller and pick the primary, alternate, secondary or base key. Their encrypt
 * side drops padding for input that fills whole blocks; their decrypt side tries no padding first,
 * then retries with the default.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

internal static class CryptoHelpers
{
    /// <summary>
    /// Each key source string is paired with a byte field that stays null until the first method
    /// needing that key converts and stores it. The text key is converted one byte per character;
    /// the others are parsed as hex.
    /// </summary>
    private static string textKeySource = StringResources.Lookup(329953327);
    private static byte[] textKey = null;
    private static string baseKeySource = StringResources.Lookup(329953286);
    private static byte[] baseKey = null;
    private static string primaryKeySource = StringResources.Lookup(329953389);
    private static byte[] primaryKey = null;
    private static string secondaryKeySource = StringResources.Lookup(329953460);
    private static byte[] secondaryKey = null;
    private static string alternateKeySource = StringResources.Lookup(329953427);
    private static byte[] alternateKey = null;

    /// <summary>
    /// Returns a new array where byte i is first[i] XOR second[i]. Both arrays must have the same
    /// length, otherwise it throws ArgumentException; for example {0x0F, 0xF0} XOR {0xFF, 0xFF}
    /// gives {0xF0, 0x0F}.
    /// </summary>
    private static byte[] Xor(this byte[] first, byte[] second)
    {
        if (first.Length != second.Length)
        {
            throw new ArgumentException(StringResources.Lookup(329953530));
        }
        var bytes = new byte[first.Length];
        for (var i = 0; i < bytes.Length; i++)
        {
            bytes[i] = (byte)(first[i] ^ second[i]);
        }
        return bytes;
    }

    /// <summary>
    /// Formats each byte with a looked-up format string and appends them in array order, or last
    /// byte first when reverse is true. When withSeparator is true, a looked-up separator follows
    /// every byte.
    /// </summary>
    private static string ToHexString(this byte[] bytes, bool withSeparator, bool reverse)
    {
        if (bytes == null)
        {
            throw new ArgumentNullException(StringResources.Lookup(329953486), StringResources.Lookup(329953585));
        }
        var empty = string.Empty;
        if (reverse)
        {
            for (var i = bytes.Length - 1; i >= 0; i--)
            {
                empty += bytes[i].ToString(StringResources.Lookup(329953552));
                if (withSeparator)
                {
                    empty += StringResources.Lookup(329953561);
                }
            }
        }
        else
        {
            foreach (var b in bytes)
            {
                empty += b.ToString(StringResources.Lookup(329953552));
                if (withSeparator)
                {
                    empty += StringResources.Lookup(329953561);
                }
            }
        }
        // Trim only removes whitespace, so a trailing separator is dropped only if it is
        // whitespace. An empty array yields an empty string.
        return empty.Trim();
    }

    /// <summary>
    /// Maps each character to one byte, so the result length equals the string length.
    /// Convert.ToByte throws OverflowException for any character above 255.
    /// </summary>
    private static byte[] ToByteArray(this string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException();
        }
        var charArray = value.ToCharArray();
        var bytes = new byte[charArray.Length];
        for (var i = 0; i < charArray.Length; i++)
        {
            bytes[i] = Convert.ToByte(charArray[i]);
        }
        return bytes;
    }

    /// <summary>
    /// Parses a hex string two digits per byte, for example "0A1F" becomes {0x0A, 0x1F}.
    /// </summary>
    private static byte[] HexToBytes(this string hex)
    {
        if (hex == null)
        {
            throw new ArgumentNullException();
        }
        var text = hex;
        // Strips the same text that ToHexString puts between bytes, plus one other looked-up
        // string, before the length check.
        text = text.Replace(StringResources.Lookup(329953561), string.Empty);
        text = text.Replace(StringResources.Lookup(329953537), string.Empty);
        // An odd number of remaining digits cannot form whole bytes, so it throws
        // ArgumentException instead.
        if (text.Length % 2 != 0)
        {
            throw new ArgumentException(StringResources.Lookup(329953545));
        }
        var bytes = new byte[text.Length / 2];
        int num = 0;
        int num2 = 0;
        while (num < text.Length - 1)
        {
            bytes[num2] = Convert.ToByte(text.Substring(num, 2), 16);
            num2++;
            num += 2;
        }
        return bytes;
    }

    /// <summary>
    /// Encrypts the string's one-byte-per-character form with the text key and returns the
    /// ciphertext through ToHexString in forward order without separators.
    /// </summary>
    internal static string EncryptText(this string value)
    {
        var memoryStream = new System.IO.MemoryStream();
        var self = value;
        if (textKey == null)
        {
            textKey = ToByteArray(textKeySource);
        }
        var key = textKey;
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = key;
        // The IV is the key reversed. The default Rijndael block is 16 bytes and the IV must match
        // it, so this only works when the text key source is 16 characters long.
        rijndaelManaged.IV = System.Linq.Enumerable.Reverse(key).ToArray();
        // Zero padding fills the last block with zero bytes; for example, a 5-character input
        // becomes one 16-byte block.
        rijndaelManaged.Padding = PaddingMode.Zeros;
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write);
        // self.Length equals the byte count because ToByteArray makes one byte per character.
        cryptoStream.Write(self.ToByteArray(), 0, self.Length);
        cryptoStream.Close();
        return ToHexString(memoryStream.ToArray(), false, false);
    }

    /// <summary>
    /// Reverses EncryptText: parses the hex, decrypts with the same key and reversed-key IV, and
    /// reads the bytes as ASCII.
    /// </summary>
    internal static string DecryptText(this string value)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (textKey == null)
        {
            textKey = ToByteArray(textKeySource);
        }
        var key = textKey;
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = key;
        rijndaelManaged.IV = System.Linq.Enumerable.Reverse(key).ToArray();
        rijndaelManaged.Padding = PaddingMode.Zeros;
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
        // Half the input length is the byte count only when HexToBytes removed nothing from the
        // string.
        cryptoStream.Write(value.HexToBytes(), 0, value.Length / 2);
        try
        {
            // The final block is processed on Close, so a CryptographicException surfaces here;
            // the whole decryption is then redone on a fresh stream with no padding.
            cryptoStream.Close();
        }
        catch (CryptographicException)
        {
            memoryStream = new System.IO.MemoryStream();
            rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Key = key;
            rijndaelManaged.IV = System.Linq.Enumerable.Reverse(key).ToArray();
            rijndaelManaged.Padding = PaddingMode.None;
            cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(value.HexToBytes(), 0, value.Length / 2);
            cryptoStream.Close();
        }
        var bytes = memoryStream.ToArray();
        // Encoding.ASCII turns any byte above 127 into '?'.
        return System.Text.Encoding.ASCII.GetString(bytes);
    }

    /// <summary>
    /// Encrypts with the primary key and the caller's IV, or with the secondary key and the IV XOR
    /// the secondary key. Both keys are parsed on first use, whichever is chosen.
    /// </summary>
    internal static byte[] EncryptBytes(this byte[] data, byte[] iv, bool useSecondaryKey)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (primaryKey == null)
        {
            primaryKey = HexToBytes(primaryKeySource);
        }
        if (secondaryKey == null)
        {
            secondaryKey = HexToBytes(secondaryKeySource);
        }
        var array = useSecondaryKey ? secondaryKey : primaryKey;
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = array;
        // Xor requires iv to match the secondary key's length, and the IV must match the 16-byte
        // block, so both must be 16 bytes on this path.
        rijndaelManaged.IV = useSecondaryKey ? Xor(iv, array) : iv;
        // Input that fills whole 16-byte blocks is encrypted unpadded and comes back at the same
        // length, for example 32 in, 32 out. Other lengths keep the default PKCS7 padding, so 20
        // bytes become 32.
        if ((data.Length % 16) == 0)
        {
            rijndaelManaged.Padding = PaddingMode.None;
        }
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        cryptoStream.Close();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Decrypts with the same key and IV choice as EncryptBytes, so a matching useSecondaryKey and
    /// IV are needed to recover the data.
    /// </summary>
    internal static byte[] DecryptBytes(this byte[] data, byte[] iv, bool useSecondaryKey)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (primaryKey == null)
        {
            primaryKey = HexToBytes(primaryKeySource);
        }
        if (secondaryKey == null)
        {
            secondaryKey = HexToBytes(secondaryKeySource);
        }
        var array = useSecondaryKey ? secondaryKey : primaryKey;
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = array;
        rijndaelManaged.IV = useSecondaryKey ? Xor(iv, array) : iv;
        // The first attempt uses no padding, which matches what EncryptBytes produced for input
        // that filled whole blocks.
        rijndaelManaged.Padding = PaddingMode.None;
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        try
        {
            // If closing throws, the work is redone on a fresh stream and a fresh instance, which
            // keeps its default padding mode.
            cryptoStream.Close();
        }
        catch (CryptographicException)
        {
            memoryStream = new System.IO.MemoryStream();
            rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Key = array;
            rijndaelManaged.IV = useSecondaryKey ? Xor(iv, array) : iv;
            cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            cryptoStream.Close();
        }
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Behaves like EncryptBytes except that the non-secondary path uses the alternate key instead
    /// of the primary key.
    /// </summary>
    internal static byte[] EncryptBytesAlt(this byte[] data, byte[] iv, bool useSecondaryKey)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (alternateKey == null)
        {
            alternateKey = HexToBytes(alternateKeySource);
        }
        if (secondaryKey == null)
        {
            secondaryKey = HexToBytes(secondaryKeySource);
        }
        var array = useSecondaryKey ? secondaryKey : alternateKey;
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = array;
        rijndaelManaged.IV = useSecondaryKey ? Xor(iv, array) : iv;
        if ((data.Length % 16) == 0)
        {
            rijndaelManaged.Padding = PaddingMode.None;
        }
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        cryptoStream.Close();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Mirrors DecryptBytes with the alternate key in place of the primary key: no padding first,
    /// then a retry with default padding if Close throws.
    /// </summary>
    internal static byte[] DecryptBytesAlt(this byte[] data, byte[] iv, bool useSecondaryKey)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (alternateKey == null)
        {
            alternateKey = HexToBytes(alternateKeySource);
        }
        if (secondaryKey == null)
        {
            secondaryKey = HexToBytes(secondaryKeySource);
        }
        var array = useSecondaryKey ? secondaryKey : alternateKey;
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = array;
        rijndaelManaged.IV = useSecondaryKey ? Xor(iv, array) : iv;
        rijndaelManaged.Padding = PaddingMode.None;
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        try
        {
            cryptoStream.Close();
        }
        catch (CryptographicException)
        {
            memoryStream = new System.IO.MemoryStream();
            rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Key = array;
            rijndaelManaged.IV = useSecondaryKey ? Xor(iv, array) : iv;
            cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            cryptoStream.Close();
        }
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Encrypts with the base key, or the base key XOR keyMask when a mask is given, using the
    /// caller's IV unchanged.
    /// </summary>
    internal static byte[] EncryptBytesWithIv(this byte[] data, byte[] keyMask, byte[] iv)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (baseKey == null)
        {
            baseKey = HexToBytes(baseKeySource);
        }
        // keyMask must have the base key's length, or Xor throws ArgumentException.
        var text = (keyMask == null) ? baseKey : Xor(keyMask, baseKey);
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = text;
        rijndaelManaged.IV = iv;
        if ((data.Length % 16) == 0)
        {
            rijndaelManaged.Padding = PaddingMode.None;
        }
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        cryptoStream.Close();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Like EncryptBytesWithIv, but the caller can also supply the key that the mask is applied to.
    /// </summary>
    internal static byte[] EncryptBytesWithKeyIv(this byte[] data, byte[] key, byte[] keyMask, byte[] iv)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (baseKey == null)
        {
            baseKey = HexToBytes(baseKeySource);
        }
        // Key choice: no mask and no key gives the base key; no mask gives the key as passed; with
        // a mask it is mask XOR (key, or the base key when key is null). For example, mask {1,2}
        // with key {3,3} gives {2,1}.
        var text = (keyMask == null) ? ((key == null) ? baseKey : key) : Xor(keyMask, key ?? baseKey);
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = text;
        rijndaelManaged.IV = iv;
        if ((data.Length % 16) == 0)
        {
            rijndaelManaged.Padding = PaddingMode.None;
        }
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        cryptoStream.Close();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Decrypts what EncryptBytesWithIv produced with the same mask and IV: it tries no padding,
    /// and if Close throws it retries with default padding.
    /// </summary>
    internal static byte[] DecryptBytesWithIv(this byte[] data, byte[] keyMask, byte[] iv)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (baseKey == null)
        {
            baseKey = HexToBytes(baseKeySource);
        }
        var text = (keyMask == null) ? baseKey : Xor(keyMask, baseKey);
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = text;
        rijndaelManaged.IV = iv;
        rijndaelManaged.Padding = PaddingMode.None;
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        try
        {
            cryptoStream.Close();
        }
        catch (CryptographicException)
        {
            memoryStream = new System.IO.MemoryStream();
            rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Key = text;
            rijndaelManaged.IV = iv;
            cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            cryptoStream.Close();
        }
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Decrypts output of EncryptBytesWithKeyIv; it picks the key by the same rule and uses the
    /// same two-attempt padding handling.
    /// </summary>
    internal static byte[] DecryptBytesWithKeyIv(this byte[] data, byte[] key, byte[] keyMask, byte[] iv)
    {
        var memoryStream = new System.IO.MemoryStream();
        if (baseKey == null)
        {
            baseKey = HexToBytes(baseKeySource);
        }
        var text = (keyMask == null) ? ((key == null) ? baseKey : key) : Xor(keyMask, key ?? baseKey);
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = text;
        rijndaelManaged.IV = iv;
        rijndaelManaged.Padding = PaddingMode.None;
        var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        try
        {
            cryptoStream.Close();
        }
        catch (CryptographicException)
        {
            memoryStream = new System.IO.MemoryStream();
            rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Key = text;
            rijndaelManaged.IV = iv;
            cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            cryptoStream.Close();
        }
        return memoryStream.ToArray();
    }
}

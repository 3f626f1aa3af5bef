/*
 * Provides AES (Rijndael, default CBC mode) encryption and decryption, along with the byte, hex
 * and character conversions these rely on. Key bytes are parsed from the static key fields the
 * first time they are needed and cached in the matching byte-array fields for later calls. Text
 * goes through Encrypt or Decrypt, which convert between a string, its one-byte-per-char form and
 * uppercase hex. Byte arrays go through the paired Encrypt/Decrypt methods, which select the
 * primary, alternate, masked or shared key, sometimes XORed with caller-supplied bytes. Each
 * decryptor retries once with a fresh transform if finishing the first one throws a
 * CryptographicException.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class CryptoHelpers
{
    /// <summary>
    /// Source of the text key: ToCharBytes turns each char into one byte, so 32 chars give a
    /// 32-byte (AES-256) key.
    /// </summary>
    private static string textKey = "ReplaceWithThirtyTwoCharacterKey";
    private static byte[] textKeyBytes = null;
    /// <summary>
    /// Each hex key field is parsed with HexToBytes on first use, so 32 hex digits give a 16-byte
    /// (AES-128) key, cached in the byte field declared after it.
    /// </summary>
    private static string sharedKeyHex = "00000000000000000000000000000000";
    private static byte[] sharedKeyBytes = null;
    private static string primaryKeyHex = "00000000000000000000000000000000";
    private static byte[] primaryKeyBytes = null;
    private static string maskedKeyHex = "00000000000000000000000000000000";
    private static byte[] maskedKeyBytes = null;
    private static string alternateKeyHex = "00000000000000000000000000000000";
    private static byte[] alternateKeyBytes = null;

    /// <summary>
    /// XORs two equal-length arrays into a new array, for example 0x0F ^ 0xF0 = 0xFF. A length
    /// mismatch throws, which is why masked IVs must be as long as the key.
    /// </summary>
    private static byte[] Xor(this byte[] array, byte[] mask)
    {
        if (array.Length != mask.Length)
            throw new ArgumentException("a");
        var result = new byte[array.Length];
        for (var i = 0; i < result.Length; i++)
            result[i] = (byte)(array[i] ^ mask[i]);
        return result;
    }

    /// <summary>
    /// Writes two uppercase hex digits per byte, optionally in reverse byte order and
    /// space-separated. {0x01,0xAB} with spaced and reversed set gives "AB 01", and Trim removes
    /// the trailing space.
    /// </summary>
    private static string ToHexString(this byte[] data, bool spaced, bool reversed)
    {
        if (data == null)
            throw new ArgumentNullException("data", "data cannot be null.");
        var s = string.Empty;
        if (reversed)
            for (var i = data.Length - 1; i >= 0; i--)
            {
                s += data[i].ToString("X2");
                if (spaced)
                    s += " ";
            }
        else
            foreach (var x in data)
            {
                s += x.ToString("X2");
                if (spaced)
                    s += " ";
            }

        return s.Trim();
    }

    /// <summary>
    /// Maps each char to the byte of the same value. Convert.ToByte throws OverflowException for
    /// any char above 255.
    /// </summary>
    private static byte[] ToCharBytes(this string text)
    {
        if (text == null)
            throw new ArgumentNullException();
        var chs = text.ToCharArray();
        var data = new byte[chs.Length];
        for (var i = 0; i < chs.Length; i++)
            data[i] = Convert.ToByte(chs[i]);
        return data;
    }

    /// <summary>
    /// Parses hex after stripping spaces and dashes, so "0A-FF" gives {0x0A,0xFF}. An odd digit
    /// count throws ArgumentException, and a non-hex pair makes Convert.ToByte throw
    /// FormatException.
    /// </summary>
    private static byte[] HexToBytes(this string hex)
    {
        if (hex == null)
            throw new ArgumentNullException();
        var s = hex;
        s = s.Replace(" ", string.Empty);
        s = s.Replace("-", string.Empty);
        if (s.Length % 2 != 0)
            throw new ArgumentException("Specified string has invalid length.");
        var result = new byte[s.Length / 2];
        for (int i = 0, j = 0; i < s.Length - 1; i += 2, j++)
            result[j] = Convert.ToByte(s.Substring(i, 2), 16);
        return result;
    }

    /// <summary>
    /// Returns the ciphertext as unspaced uppercase hex, using zero padding up to the 16-byte block
    /// size.
    /// </summary>
    internal static string Encrypt(this string text)
    {
        var ms = new MemoryStream();
        if (textKeyBytes == null)
            textKeyBytes = textKey.ToCharBytes();
        var key = textKeyBytes;
        var rm = new RijndaelManaged();
        rm.Key = key;
        // The IV is the key reversed and cut to 16 bytes: key bytes k0..k31 give k31, k30, … k16.
        // Encrypt and Decrypt must derive it the same way.
        rm.IV = key.Reverse().Take(16).ToArray();
        rm.Padding = PaddingMode.Zeros;
        var cs = new CryptoStream(ms, rm.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(text.ToCharBytes(), 0, text.Length);
        // Closing the stream flushes and pads the final block. Reading the MemoryStream before
        // this would miss that block.
        cs.Close();
        return ms.ToArray().ToHexString(false, false);
    }

    /// <summary>
    /// Reverses Encrypt: hex is turned into bytes, decrypted with the same key and IV, and decoded
    /// as Latin-1 so each byte becomes one char again.
    /// </summary>
    internal static string Decrypt(this string hex)
    {
        var ms = new MemoryStream();
        if (textKeyBytes == null)
            textKeyBytes = textKey.ToCharBytes();
        var key = textKeyBytes;
        var rm = new RijndaelManaged();
        rm.Key = key;
        rm.IV = key.Reverse().Take(16).ToArray();
        rm.Padding = PaddingMode.Zeros;
        var cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(hex.HexToBytes(), 0, hex.Length / 2);
        // Final-block padding errors surface on Close, so only that call is guarded.
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            // The fallback uses a new stream and transform with PKCS7 padding. The first attempt's
            // partial output is thrown away.
            ms = new MemoryStream();
            rm = new RijndaelManaged();
            rm.Key = key;
            rm.IV = key.Reverse().Take(16).ToArray();
            rm.Padding = PaddingMode.PKCS7;
            cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(hex.HexToBytes(), 0, hex.Length / 2);
            cs.Close();
        }

        var output = ms.ToArray();
        return Encoding.Latin1.GetString(output);
    }

    /// <summary>
    /// Encrypts with the masked key when masked is true, otherwise with the primary key. In masked
    /// mode the IV is XORed with the key, so iv must be 16 bytes long.
    /// </summary>
    internal static byte[] EncryptBytes(this byte[] array, byte[] iv, bool masked)
    {
        var ms = new MemoryStream();
        if (primaryKeyBytes == null)
            primaryKeyBytes = primaryKeyHex.HexToBytes();
        if (maskedKeyBytes == null)
            maskedKeyBytes = maskedKeyHex.HexToBytes();
        // Both key fields are loaded whatever the mode, so either cache is ready for later calls.
        var key = masked ? maskedKeyBytes : primaryKeyBytes;
        var rm = new RijndaelManaged();
        rm.Key = key;
        // With masked set, IV = iv XOR key. The matching decryptor must apply the same XOR to
        // recover the identical IV.
        rm.IV = masked ? iv.Xor(key) : iv;
        if (array.Length % 16 == 0)
            rm.Padding = PaddingMode.PKCS7;
        var cs = new CryptoStream(ms, rm.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(array, 0, array.Length);
        cs.Close();
        return ms.ToArray();
    }

    /// <summary>
    /// Decryption counterpart of EncryptBytes with the same key and IV selection, first using PKCS7
    /// padding.
    /// </summary>
    internal static byte[] DecryptBytes(this byte[] array, byte[] iv, bool masked)
    {
        var ms = new MemoryStream();
        if (primaryKeyBytes == null)
            primaryKeyBytes = primaryKeyHex.HexToBytes();
        if (maskedKeyBytes == null)
            maskedKeyBytes = maskedKeyHex.HexToBytes();
        var key = masked ? maskedKeyBytes : primaryKeyBytes;
        var rm = new RijndaelManaged();
        rm.Key = key;
        rm.IV = masked ? iv.Xor(key) : iv;
        rm.Padding = PaddingMode.PKCS7;
        var cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(array, 0, array.Length);
        // If finishing throws, a new transform is built with the same key and IV but without
        // setting Padding, so its default padding applies. The retry's output replaces the first
        // attempt's output.
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            ms = new MemoryStream();
            rm = new RijndaelManaged();
            rm.Key = key;
            rm.IV = masked ? iv.Xor(key) : iv;
            cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(array, 0, array.Length);
            cs.Close();
        }

        return ms.ToArray();
    }

    /// <summary>
    /// Same as EncryptBytes, but the unmasked key is the alternate key instead of the primary one.
    /// </summary>
    internal static byte[] EncryptBytesAlt(this byte[] array, byte[] iv, bool masked)
    {
        var ms = new MemoryStream();
        if (alternateKeyBytes == null)
            alternateKeyBytes = alternateKeyHex.HexToBytes();
        if (maskedKeyBytes == null)
            maskedKeyBytes = maskedKeyHex.HexToBytes();
        var key = masked ? maskedKeyBytes : alternateKeyBytes;
        var rm = new RijndaelManaged();
        rm.Key = key;
        rm.IV = masked ? iv.Xor(key) : iv;
        if (array.Length % 16 == 0)
            rm.Padding = PaddingMode.PKCS7;
        var cs = new CryptoStream(ms, rm.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(array, 0, array.Length);
        cs.Close();
        return ms.ToArray();
    }

    /// <summary>
    /// Decryption counterpart of EncryptBytesAlt, with the same retry-on-failure step as
    /// DecryptBytes.
    /// </summary>
    internal static byte[] DecryptBytesAlt(this byte[] array, byte[] iv, bool masked)
    {
        var ms = new MemoryStream();
        if (alternateKeyBytes == null)
            alternateKeyBytes = alternateKeyHex.HexToBytes();
        if (maskedKeyBytes == null)
            maskedKeyBytes = maskedKeyHex.HexToBytes();
        var key = masked ? maskedKeyBytes : alternateKeyBytes;
        var rm = new RijndaelManaged();
        rm.Key = key;
        rm.IV = masked ? iv.Xor(key) : iv;
        rm.Padding = PaddingMode.PKCS7;
        var cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(array, 0, array.Length);
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            ms = new MemoryStream();
            rm = new RijndaelManaged();
            rm.Key = key;
            rm.IV = masked ? iv.Xor(key) : iv;
            cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(array, 0, array.Length);
            cs.Close();
        }

        return ms.ToArray();
    }

    /// <summary>
    /// The key is the shared key when psk is null, otherwise psk XOR the shared key, so a non-null
    /// psk must be 16 bytes. The caller supplies the IV unchanged.
    /// </summary>
    internal static byte[] EncryptWithSalt(this byte[] array, byte[] psk, byte[] iv)
    {
        var ms = new MemoryStream();
        if (sharedKeyBytes == null)
            sharedKeyBytes = sharedKeyHex.HexToBytes();
        // Example: if psk and the shared key are both all 0xFF, the XOR gives an all-zero key.
        var key = psk == null ? sharedKeyBytes : psk.Xor(sharedKeyBytes);
        var rm = new RijndaelManaged();
        rm.Key = key;
        rm.IV = iv;
        if (array.Length % 16 == 0)
            rm.Padding = PaddingMode.PKCS7;
        var cs = new CryptoStream(ms, rm.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(array, 0, array.Length);
        cs.Close();
        return ms.ToArray();
    }

    /// <summary>
    /// Like EncryptWithSalt, but the key can also be masked with ivPsk.
    /// </summary>
    internal static byte[] EncryptWithSaltAndIv(this byte[] array, byte[] psk, byte[] ivPsk, byte[] iv)
    {
        var ms = new MemoryStream();
        if (sharedKeyBytes == null)
            sharedKeyBytes = sharedKeyHex.HexToBytes();
        // Key choice: no ivPsk and no psk gives the shared key. No ivPsk gives psk. An ivPsk with
        // no psk gives ivPsk XOR the shared key. Both present gives ivPsk XOR psk.
        var key = ivPsk == null ? psk == null ? sharedKeyBytes : psk : ivPsk.Xor(psk == null ? sharedKeyBytes : psk);
        var rm = new RijndaelManaged();
        rm.Key = key;
        rm.IV = iv;
        if (array.Length % 16 == 0)
            rm.Padding = PaddingMode.PKCS7;
        var cs = new CryptoStream(ms, rm.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(array, 0, array.Length);
        cs.Close();
        return ms.ToArray();
    }

    /// <summary>
    /// Decryption counterpart of EncryptWithSalt with the same key derivation, retrying once with
    /// default padding if Close throws.
    /// </summary>
    internal static byte[] DecryptWithSalt(this byte[] array, byte[] psk, byte[] iv)
    {
        var ms = new MemoryStream();
        if (sharedKeyBytes == null)
            sharedKeyBytes = sharedKeyHex.HexToBytes();
        var key = psk == null ? sharedKeyBytes : psk.Xor(sharedKeyBytes);
        var rm = new RijndaelManaged();
        rm.Key = key;
        rm.IV = iv;
        rm.Padding = PaddingMode.PKCS7;
        var cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(array, 0, array.Length);
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            ms = new MemoryStream();
            rm = new RijndaelManaged();
            rm.Key = key;
            rm.IV = iv;
            cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(array, 0, array.Length);
            cs.Close();
        }

        return ms.ToArray();
    }

    /// <summary>
    /// Decryption counterpart of EncryptWithSaltAndIv. It uses the same four-way key choice, so
    /// encryption and decryption must pass matching psk and ivPsk values.
    /// </summary>
    internal static byte[] DecryptWithSaltAndIv(this byte[] array, byte[] psk, byte[] ivPsk, byte[] iv)
    {
        var ms = new MemoryStream();
        if (sharedKeyBytes == null)
            sharedKeyBytes = sharedKeyHex.HexToBytes();
        var key = ivPsk == null ? psk == null ? sharedKeyBytes : psk : ivPsk.Xor(psk == null ? sharedKeyBytes : psk);
        var rm = new RijndaelManaged();
        rm.Key = key;
        rm.IV = iv;
        rm.Padding = PaddingMode.PKCS7;
        var cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(array, 0, array.Length);
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            ms = new MemoryStream();
            rm = new RijndaelManaged();
            rm.Key = key;
            rm.IV = iv;
            cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(array, 0, array.Length);
            cs.Close();
        }

        return ms.ToArray();
    }
}

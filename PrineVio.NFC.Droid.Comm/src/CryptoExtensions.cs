/*
 * Provides AES (Rijndael) encryption and decryption as extension methods on strings and byte
 * arrays, using keys built lazily from the static source strings on first use. The text methods
 * turn a string into one byte per character, encrypt it with zero padding and return uppercase
 * hex, and DecryptText follows the same path backwards. The byte methods choose their key from a
 * flag, or from optional caller keys XORed with a built-in key. Encrypt methods drop padding for
 * input that fills whole 16-byte blocks. The matching decrypt methods first try the default
 * padding and, if closing the stream throws, decrypt again without padding.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class CryptoExtensions
{
    static string textKeySource = "133@NE8etnF4E$QKrJr9TUu@QhKvxu2!";
    /// <summary>
    /// Cache for the text key, filled from textKeySource on the first EncryptText or DecryptText
    /// call and reused afterwards.
    /// </summary>
    static byte[] textKey;

    static string derivedKeySource = "nbOsNhm^qcycHlWHaBm89KQdDrxFZbgv";
    /// <summary>
    /// Filled by StringToByte on first use by the four Iv methods; it is the key when no caller key
    /// is given and the XOR partner of a caller key otherwise.
    /// </summary>
    static byte[] derivedKey;

    static string primaryKeySource = "DD15Kg2*Hqin3f23";
    /// <summary>
    /// Key of the selected-key pair when addedKey is false.
    /// </summary>
    static byte[] primaryKey;

    static string tertiaryKeySource = "447xWt&_Qx7PYQ%k";
    /// <summary>
    /// Key of the tertiary-key pair when addedKey is false.
    /// </summary>
    static byte[] tertiaryKey;

    static string additionalKeySource = "ZHkFyed!M3%bwwPu";
    /// <summary>
    /// Shared by the selected-key and tertiary-key methods when addedKey is true; there it is both
    /// the AES key and XORed with the caller's bytes to form the IV.
    /// </summary>
    static byte[] additionalKey;

    #region Helpers

    // -----------------------------------------------------------------
    // methods for Bytes Leghts
    // -----------------------------------------------------------------

    private static byte[] XorBytes(this byte[] firstBytes, byte[] secondBytes)
    {
        // Both arrays must have the same length and the result has that length, e.g. {0x0F, 0x55}
        // XOR {0xF0, 0x55} gives {0xFF, 0x00}.
        if (firstBytes.Length != secondBytes.Length)
        {
            throw new ArgumentException("arrays hav different length");
        }

        var xorBytes = new byte[firstBytes.Length];

        for (var i = 0; i < xorBytes.Length; i++)
        {
            xorBytes[i] = (byte)(firstBytes[i] ^ secondBytes[i]);
        }

        return xorBytes;
    }


    // -----------------------------------------------------------------
    // methods for Strings
    // -----------------------------------------------------------------

    private static string ConvertToString(this byte[] input, bool addSpaceAfterEachByte, bool reverse)
    {
        // Formats each byte as two uppercase hex digits, optionally spaced and optionally last
        // byte first; e.g. {0x01, 0xAB} with spaces and reverse gives "AB 01", and with neither it
        // gives "01AB". An empty array gives an empty string.
        if (input == null)
            throw new ArgumentNullException("input", "input byte array is NULL");

        string nfcString = string.Empty;

        if (reverse)
        {
            for (int iCount = input.Length - 1; iCount >= 0; iCount--)
            {
                nfcString += input[iCount].ToString("X2");

                if (addSpaceAfterEachByte)
                    nfcString += " ";
            }
        }
        else
        {
            foreach (byte b in input)
            {
                nfcString += b.ToString("X2");

                if (addSpaceAfterEachByte)
                    nfcString += " ";
            }
        }

        // Trim removes the space written after the final byte.
        return nfcString.Trim();
    }

    private static byte[] ConvertToByteArray(this string input)
    {
        if (input == null)
            throw new ArgumentNullException();

        // Each char becomes one byte by its code, so the byte count equals the string length;
        // Convert.ToByte throws OverflowException for a char above 255.
        var chars = input.ToCharArray();
        var bytes = new byte[chars.Length];

        for (var i = 0; i < chars.Length; i++)
            bytes[i] = Convert.ToByte(chars[i]);

        return bytes;
    }

    private static byte[] StringToByte(this string input)
    {
        if (input == null)
            throw new ArgumentNullException();

        var workString = input;

        // Spaces and commas are separators only, so "0A, FF" becomes "0AFF" and then {0x0A, 0xFF}.
        workString = workString.Replace(" ", string.Empty);
        workString = workString.Replace(",", string.Empty);

        // An odd count of hex digits cannot form whole bytes and is rejected; an empty string
        // gives an empty array.
        if (workString.Length % 2 != 0)
        {
            throw new ArgumentException("Input string contains not an even number of sign");
        }
        var bytes = new byte[workString.Length / 2];
        int count = 0, countByte = 0;
        for (; count < workString.Length - 1; count += 2)
        {
            // Each pair is parsed as base 16; a character outside 0-9, A-F and a-f makes
            // Convert.ToByte throw FormatException.
            bytes[countByte] = Convert.ToByte(workString.Substring(count, 2), 16);

            countByte++;
        }
        return bytes;
    }

    #endregion

    #region crypt_methods

    // --------------------------------------------------------
    // methods for RijndaelManaged crypt
    // --------------------------------------------------------

    internal static string EncryptText(this string data)
    {
        MemoryStream mStream = new MemoryStream();

        // Lazy fill of the shared text key; DecryptText builds it the same way, so both methods
        // use identical bytes.
        if (textKey == null)
        {
            textKey = textKeySource.ConvertToByteArray();
        }

        var key = textKey;
        // The IV is the key's last 16 bytes in reverse order, so it is fixed per key; zero padding
        // fills the last block with 0x00 bytes rather than a length marker.
        var aes = new RijndaelManaged
        {
            Key = key,
            IV = key.Reverse().Take(16).ToArray(),
            Padding = PaddingMode.Zeros
        };
        var cs = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
        // data.Length equals the array length because ConvertToByteArray writes one byte per char.
        cs.Write(data.ConvertToByteArray(), 0, data.Length);
        // Closing the CryptoStream flushes the final padded block into mStream, so it must happen
        // before mStream is read.
        cs.Close();
        // The output is unspaced, unreversed uppercase hex with two characters per ciphertext
        // byte, which is the form DecryptText parses.
        return mStream.ToArray().ConvertToString(false, false);
    }

    internal static string DecryptText(this string cryptedString)
    {
        MemoryStream mStream = new MemoryStream();

        if (textKey == null)
        {
            textKey = textKeySource.ConvertToByteArray();
        }

        var key = textKey;
        var aes = new RijndaelManaged
        {
            Key = key,
            IV = key.Reverse().Take(16).ToArray(),
            Padding = PaddingMode.Zeros
        };
        var cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
        // Length / 2 is the byte count only for unseparated hex such as EncryptText returns, so
        // the input must carry no spaces or commas.
        cs.Write(cryptedString.StringToByte(), 0, cryptedString.Length / 2);
        // Close finalizes decryption; if it throws CryptographicException, the whole hex input is
        // decrypted again with no padding into a fresh stream, and the first attempt's output is
        // dropped.
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            mStream = new MemoryStream();
            aes = new RijndaelManaged
            {
                Key = key,
                IV = key.Reverse().Take(16).ToArray(),
                Padding = PaddingMode.None
            };
            cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cryptedString.StringToByte(), 0, cryptedString.Length / 2);
            cs.Close();
        }

        var decryptstring = mStream.ToArray();

        // one byte per char, as ConvertToByteArray wrote it; the zero padding is dropped
        return Encoding.Latin1.GetString(decryptstring).TrimEnd('\0');
    }

    internal static byte[] EncryptWithSelectedKey(this byte[] input, byte[] useKey, bool addedKey)
    {
        MemoryStream mStream = new MemoryStream();

        // The primary and additional keys are built once and reused by DecryptWithSelectedKey; the
        // additional key is also reused by the tertiary methods.
        if (primaryKey == null)
        {
            primaryKey = primaryKeySource.StringToByte();
        }

        if (additionalKey == null)
        {
            additionalKey = additionalKeySource.StringToByte();
        }

        // With addedKey, the additional key is the AES key and the IV is useKey XOR that key, so
        // useKey must have the key's length or XorBytes throws. Without addedKey, the primary key
        // is used and useKey is the IV as given.
        var baseKey = addedKey ? additionalKey : primaryKey;
        var aes = new RijndaelManaged
        {
            Key = baseKey,
            IV = addedKey ? useKey.XorBytes(baseKey) : useKey
        };

        // Input that fills whole 16-byte blocks is sent unpadded, so 32 bytes give 32 bytes of
        // ciphertext; other lengths keep RijndaelManaged's default PKCS7 padding, so 20 bytes give
        // 32.
        if (input.Length % 16 == 0)
        {
            aes.Padding = PaddingMode.None;
        }

        var cs = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        cs.Close();

        return mStream.ToArray();
    }

    internal static byte[] DecryptWithSelectedKey(this byte[] input, byte[] useKey, bool addedKey)
    {
        MemoryStream mStream = new MemoryStream();

        if (primaryKey == null)
        {
            primaryKey = primaryKeySource.StringToByte();
        }

        if (additionalKey == null)
        {
            additionalKey = additionalKeySource.StringToByte();
        }

        // Key and IV are chosen exactly as in EncryptWithSelectedKey, so both calls need the same
        // useKey and addedKey.
        var baseKey = addedKey ? additionalKey : primaryKey;
        var aes = new RijndaelManaged
        {
            Key = baseKey,
            IV = addedKey ? useKey.XorBytes(baseKey) : useKey
        };
        var cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        // The first attempt uses the default PKCS7 padding; if unpadded ciphertext makes its
        // padding check throw at Close, the same bytes are decrypted again with no padding.
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            mStream = new MemoryStream();
            aes = new RijndaelManaged
            {
                Key = baseKey,
                IV = addedKey ? useKey.XorBytes(baseKey) : useKey,
                Padding = PaddingMode.None
            };
            cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(input, 0, input.Length);
            cs.Close();
        }

        return mStream.ToArray();
    }

    internal static byte[] EncryptWithTertiaryKey(this byte[] input, byte[] useKey, bool addedKey)
    {
        MemoryStream mStream = new MemoryStream();

        if (tertiaryKey == null)
        {
            tertiaryKey = tertiaryKeySource.StringToByte();
        }

        if (additionalKey == null)
        {
            additionalKey = additionalKeySource.StringToByte();
        }

        // Same scheme as EncryptWithSelectedKey, but the tertiary key replaces the primary key
        // when addedKey is false.
        var baseKey = addedKey ? additionalKey : tertiaryKey;
        var aes = new RijndaelManaged
        {
            Key = baseKey,
            IV = addedKey ? useKey.XorBytes(baseKey) : useKey
        };

        // Block-aligned input is sent unpadded, which the padding fallback in
        // DecryptWithTertiaryKey handles.
        if (input.Length % 16 == 0)
        {
            aes.Padding = PaddingMode.None;
        }

        var cs = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        cs.Close();

        return mStream.ToArray();
    }

    internal static byte[] DecryptWithTertiaryKey(this byte[] input, byte[] useKey, bool addedKey)
    {
        MemoryStream mStream = new MemoryStream();

        if (tertiaryKey == null)
        {
            tertiaryKey = tertiaryKeySource.StringToByte();
        }

        if (additionalKey == null)
        {
            additionalKey = additionalKeySource.StringToByte();
        }

        // Must match the key and IV choice of EncryptWithTertiaryKey.
        var baseKey = addedKey ? additionalKey : tertiaryKey;
        var aes = new RijndaelManaged
        {
            Key = baseKey,
            IV = addedKey ? useKey.XorBytes(baseKey) : useKey
        };
        var cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        // Same fallback as DecryptWithSelectedKey: decrypt again without padding when Close
        // throws.
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            mStream = new MemoryStream();
            aes = new RijndaelManaged
            {
                Key = baseKey,
                IV = addedKey ? useKey.XorBytes(baseKey) : useKey,
                Padding = PaddingMode.None
            };
            cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(input, 0, input.Length);
            cs.Close();
        }

        return mStream.ToArray();
    }

    // --------------------------------------------------------
    // methods for crypt with given key and iv
    // --------------------------------------------------------

    internal static byte[] EncryptWithIv(this byte[] input, byte[] inKey, byte[] inVI)
    {
        var mStream = new MemoryStream();

        if (derivedKey == null)
        {
            derivedKey = derivedKeySource.StringToByte();
        }

        // With no caller key the derived key is used alone; otherwise inKey XOR derivedKey is the
        // key, so inKey must have the derived key's length.
        var usedKey = inKey == null ? derivedKey : inKey.XorBytes(derivedKey);
        // The caller's IV is used as given and must match the 16-byte block size.
        var aes = new RijndaelManaged
        {
            Key = usedKey,
            IV = inVI
        };

        // Unpadded for whole blocks and PKCS7 otherwise, as in the other encrypt methods.
        if (input.Length % 16 == 0)
        {
            aes.Padding = PaddingMode.None;
        }

        var cs = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        cs.Close();

        return mStream.ToArray();
    }

    internal static byte[] EncryptWithKeyAndIv(this byte[] input, byte[] inKey, byte[] shipKey, byte[] inVI)
    {
        var mStream = new MemoryStream();

        if (derivedKey == null)
        {
            derivedKey = derivedKeySource.StringToByte();
        }

        // No keys gives derivedKey, and inKey alone is used as is, unlike EncryptWithIv, which
        // XORs it with derivedKey. A shipKey is XORed with inKey, or with derivedKey when inKey is
        // null.
        var usedKey = shipKey == null ? inKey == null ? derivedKey : inKey : shipKey.XorBytes(inKey == null ? derivedKey : inKey);
        var aes = new RijndaelManaged
        {
            Key = usedKey,
            IV = inVI
        };

        if (input.Length % 16 == 0)
        {
            aes.Padding = PaddingMode.None;
        }

        var cs = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        cs.Close();

        return mStream.ToArray();
    }

    internal static byte[] DecryptWithIv(this byte[] input, byte[] inKey, byte[] inVI)
    {
        MemoryStream mStream = new MemoryStream();

        if (derivedKey == null)
        {
            derivedKey = derivedKeySource.StringToByte();
        }

        // Same key rule as EncryptWithIv, so a ciphertext from EncryptWithKeyAndIv with only inKey
        // set does not decrypt here.
        var usedKey = inKey == null ? derivedKey : inKey.XorBytes(derivedKey);
        var aes = new RijndaelManaged
        {
            Key = usedKey,
            IV = inVI
        };
        var cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        // Decrypt again with no padding when the padded attempt fails at Close.
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            mStream = new MemoryStream();
            aes = new RijndaelManaged
            {
                Key = usedKey,
                IV = inVI,
                Padding = PaddingMode.None
            };
            cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(input, 0, input.Length);
            cs.Close();
        }
        return mStream.ToArray();
    }

    internal static byte[] DecryptWithKeyAndIv(this byte[] input, byte[] inKey, byte[] shipKey, byte[] inVI)
    {
        MemoryStream mStream = new MemoryStream();

        if (derivedKey == null)
        {
            derivedKey = derivedKeySource.StringToByte();
        }

        // Same three-way key rule as EncryptWithKeyAndIv.
        var usedKey = shipKey == null ? inKey == null ? derivedKey : inKey : shipKey.XorBytes(inKey == null ? derivedKey : inKey);
        var aes = new RijndaelManaged
        {
            Key = usedKey,
            IV = inVI
        };
        var cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        // Same no-padding fallback as DecryptWithIv.
        try
        {
            cs.Close();
        }
        catch (CryptographicException)
        {
            mStream = new MemoryStream();
            aes = new RijndaelManaged
            {
                Key = usedKey,
                IV = inVI,
                Padding = PaddingMode.None
            };
            cs = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(input, 0, input.Length);
            cs.Close();
        }
        return mStream.ToArray();
    }

    #endregion
}

/*
 * Provides symmetric encryption helpers built on RijndaelManaged, with a CryptoStream writing into
 * a MemoryStream. One string pair turns text into a hex ciphertext and back. The byte-array pairs
 * either pick their key from one of several static key fields or derive it by XOR from caller
 * bytes, and they take the IV from the caller or derive it from pass. Each key field is built from
 * its source string on first use and then reused by every later call. Each decryptor first
 * decrypts with the default padding; if closing the stream throws a CryptographicException, it
 * decrypts the whole input again with no padding.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;

internal static class AesHelpers
 {
  /// <summary>
  /// Each char becomes one byte through ToByteArray, so the string length sets the key length: 32
  /// chars give a 256-bit key.
  /// </summary>
  private static string StringKeySource = "REPLACE_WITH_32_CHAR_SECRET_KEY_";
  /// <summary>
  /// Stays null until the first EncryptString or DecryptString call builds it, then it is reused.
  /// </summary>
  private static byte[] stringKey = null;

  /// <summary>
  /// Parsed as hex, two chars per byte; AesEncryptWithIv, AesDecryptWithIv and the WithKeyIv pair
  /// use it.
  /// </summary>
  private static string NoiseKeySource = "00000000000000000000000000000000";
  private static byte[] noiseKey = null;

  /// <summary>
  /// Used as the key by AesEncrypt and AesDecrypt when xored is false.
  /// </summary>
  private static string PrimaryKeySource = "00000000000000000000000000000000";
  private static byte[] primaryKey = null;

  /// <summary>
  /// When xored is true, it is both the key and the mask that turns pass into the IV.
  /// </summary>
  private static string XorKeySource = "00000000000000000000000000000000";
  private static byte[] xorKey = null;

  /// <summary>
  /// Takes primaryKey's place in the Tertiary pair.
  /// </summary>
  private static string TertiaryKeySource = "00000000000000000000000000000000";
  private static byte[] tertiaryKey = null;

  /// <summary>
  /// Maps each char to one byte, encrypts the bytes with stringKey and zero padding, and returns
  /// lowercase hex without spaces; DecryptString reverses this.
  /// </summary>
  internal static string EncryptString(this string input) // Encrypt
    {
   MemoryStream stream = new MemoryStream(); // memory stream
   if (stringKey == null) // create key if it is not created
    {
    stringKey = StringKeySource.ToByteArray();
    }

   byte[] key = stringKey;
   RijndaelManaged rij = new RijndaelManaged();
   rij.Key = key;
   // The IV is the last 16 key bytes in reverse order: for key bytes k0..k31 it is k31, k30, …,
   // k16.
   rij.IV = key.Reverse().Take(16).ToArray();
   // Fills the last block with zero bytes, so 20 input bytes become 32 bytes of ciphertext;
   // DecryptString trims these zeros, along with any trailing '\0' chars that were in the input.
   rij.Padding = PaddingMode.Zeros;
   CryptoStream crypto = new CryptoStream(stream, rij.CreateEncryptor(), CryptoStreamMode.Write);
   // input.Length equals the byte count here because ToByteArray writes one byte per char.
   crypto.Write(input.ToByteArray(), 0, input.Length);
   crypto.Close();
   return stream.ToArray().ToHex(false, false).Trim();
    }

  internal static string DecryptString(this string input) // Decrypt
    {
   MemoryStream stream = new MemoryStream();
   if (stringKey == null) // create key if it is not created
    {
    stringKey = StringKeySource.ToByteArray();
    }

   byte[] key = stringKey;
   RijndaelManaged rij = new RijndaelManaged();
   rij.Key = key;
   rij.IV = key.Reverse().Take(16).ToArray();
   rij.Padding = PaddingMode.Zeros;
   CryptoStream crypto = new CryptoStream(stream, rij.CreateDecryptor(), CryptoStreamMode.Write);
   // Each byte takes two hex digits, so half the string length is the byte count.
   crypto.Write (input.HexToBytes(), 0, input.Length / 2);
   try
   {
     // Closing the stream flushes the final block, which is where a decryption failure shows up.
     crypto.Close();
   }
   catch (System.Security.Cryptography.CryptographicException exp)
   {
    // A fresh stream and cipher are used so that no output from the failed attempt stays in the
    // result.
    stream = new MemoryStream();
    rij = new RijndaelManaged();
    rij.Key = key;
    rij.IV = key.Reverse().Take(16).ToArray();
    rij.Padding = PaddingMode.None;
    crypto = new CryptoStream(stream, rij.CreateDecryptor(), CryptoStreamMode.Write);
    crypto.Write (input.HexToBytes(), 0, input.Length / 2);

    crypto.Close();
   }
   byte[] output = stream.ToArray();
   // one byte per char, as ToByteArray wrote it; the zero padding is dropped
   return Encoding.Latin1.GetString(output).TrimEnd('\0');
    }

  /// <summary>
  /// When xored is false, the key is primaryKey and pass is the IV. When xored is true, the key is
  /// xorKey and the IV is pass XOR xorKey, which needs both to have the same length. The IV must
  /// match the 16-byte block size.
  /// </summary>
  internal static byte[] AesEncrypt(this byte[] input, byte[] pass, bool xored) // encrypt
   {
   MemoryStream ms = new  MemoryStream();
   if (primaryKey == null) // salt for key
   {
    primaryKey = PrimaryKeySource.HexToBytes();
   }
   if (xorKey == null) // salt for iv
   {
    xorKey = XorKeySource.HexToBytes();
   }
   byte[] dynamicSalt = xored ? xorKey : primaryKey;

   RijndaelManaged rij = new RijndaelManaged { Key = dynamicSalt, };
   rij.IV = xored ? pass.Xor(dynamicSalt) : pass;
   // Input made of whole blocks is encrypted without padding, so 32 bytes in give 32 bytes out;
   // any other length keeps the default PKCS7 padding, so 20 bytes in give 32 bytes out.
   if (input.Length % 16 == 0)
   {
     rij.Padding = PaddingMode.None;
   }
   CryptoStream cs = new CryptoStream(ms, rij.CreateEncryptor(), CryptoStreamMode.Write);
   cs.Write(input, 0, input.Length);
   cs.Close();

   return ms.ToArray();
   }

  /// <summary>
  /// Picks its key and IV the same way AesEncrypt does. Whole-block plaintext was encrypted without
  /// padding, so the padded first attempt can fail on close; the unpadded retry then returns the
  /// raw plaintext.
  /// </summary>
  internal static byte[] AesDecrypt(this byte[] input, byte[] pass, bool xored) // decrypt
   {
   MemoryStream ms = new  MemoryStream();
   if (primaryKey == null) // salt for key
   {
    primaryKey = PrimaryKeySource.HexToBytes();
   }
   if (xorKey == null) // salt for iv
   {
    xorKey = XorKeySource.HexToBytes();
   }
   byte[] dynamicSalt = xored ? xorKey : primaryKey;

    RijndaelManaged rij = new RijndaelManaged { Key = dynamicSalt, };
    rij.IV = xored ? pass.Xor(dynamicSalt) : pass;
    CryptoStream cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Write);
    cs.Write(input, 0, input.Length);
    try
    {
     cs.Close();
    }
    catch (System.Security.Cryptography.CryptographicException exp)
    {
     ms = new MemoryStream();
     rij = new RijndaelManaged() { Key = dynamicSalt, };
     rij.IV = xored ? pass.Xor(dynamicSalt) : pass;
     rij.Padding = PaddingMode.None;
     cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Write);
     cs.Write(input, 0, input.Length);
     cs.Close();
    }
   return ms.ToArray();
   }

  /// <summary>
  /// Works like AesEncrypt, but uses tertiaryKey instead of primaryKey when xored is false.
  /// </summary>
  internal static byte[] AesEncryptTertiary(this byte[] input, byte[] pass, bool xored) // encrypt
   {
   MemoryStream ms = new  MemoryStream();
   if (tertiaryKey == null) // salt for key
   {
    tertiaryKey = TertiaryKeySource.HexToBytes();
   }
   if (xorKey == null) // salt for iv
   {
    xorKey = XorKeySource.HexToBytes();
   }
   byte[] dynamicSalt = xored ? xorKey : tertiaryKey;

   RijndaelManaged rij = new RijndaelManaged { Key = dynamicSalt, };
   rij.IV = xored ? pass.Xor(dynamicSalt) : pass;
   if (input.Length % 16 == 0)
   {
     rij.Padding = PaddingMode.None;
   }
   CryptoStream cs = new CryptoStream(ms, rij.CreateEncryptor(), CryptoStreamMode.Write);
   cs.Write(input, 0, input.Length);
   cs.Close();

   return ms.ToArray();
   }

  /// <summary>
  /// Counterpart of AesEncryptTertiary, with the same padded-then-unpadded fallback as AesDecrypt.
  /// </summary>
  internal static byte[] AesDecryptTertiary(this byte[] input, byte[] pass, bool xored) // decrypt
   {
   MemoryStream ms = new  MemoryStream();
   if (tertiaryKey == null) // salt for key
   {
    tertiaryKey = TertiaryKeySource.HexToBytes();
   }
   if (xorKey == null) // salt for iv
   {
    xorKey = XorKeySource.HexToBytes();
   }
   byte[] dynamicSalt = xored ? xorKey : tertiaryKey;

    RijndaelManaged rij = new RijndaelManaged { Key = dynamicSalt, };
    rij.IV = xored ? pass.Xor(dynamicSalt) : pass;
    CryptoStream cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Write);
    cs.Write(input, 0, input.Length);
    try
    {
     cs.Close();
    }
    catch (System.Security.Cryptography.CryptographicException exp)
    {
     ms = new MemoryStream();
     rij = new RijndaelManaged() { Key = dynamicSalt, };
     rij.IV = xored ? pass.Xor(dynamicSalt) : pass;
     rij.Padding = PaddingMode.None;
     cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Write);
     cs.Write(input, 0, input.Length);
     cs.Close();
    }
   return ms.ToArray();
   }

  /// <summary>
  /// The key is noiseKey, or pass XOR noiseKey when pass is given, which needs both to have equal
  /// lengths. The caller's iv is used as it is.
  /// </summary>
  internal static byte[] AesEncryptWithIv(this byte[] input, byte[] pass, byte[] iv) // encrypt
   {
   MemoryStream ms = new  MemoryStream();
   if (noiseKey == null) // salt for key
   {
    noiseKey = NoiseKeySource.HexToBytes();
   }
   byte[] dynamicSalt = pass == null ? noiseKey : pass.Xor(noiseKey);

   RijndaelManaged rij = new RijndaelManaged { Key = dynamicSalt, };
   rij.IV = iv;
   if (input.Length % 16 == 0)
   {
     rij.Padding = PaddingMode.None;
   }
   CryptoStream cs = new CryptoStream(ms, rij.CreateEncryptor(), CryptoStreamMode.Write);
   cs.Write(input, 0, input.Length);
   cs.Close();

   return ms.ToArray();
   }

  internal static byte[] AesEncryptWithKeyIv(this byte[] input, byte[] pass, byte[] keyMask, byte[] iv) // encrypt
   {
   MemoryStream ms = new  MemoryStream();
   if (noiseKey == null) // salt for key
   {
    noiseKey = NoiseKeySource.HexToBytes();
   }
   // With keyMask and pass both null, the key is noiseKey; with only pass given, the key is pass
   // itself; with keyMask given, the key is keyMask XOR pass, or keyMask XOR noiseKey when pass is
   // null.
   byte[] dynamicSalt = keyMask == null ? pass == null ? noiseKey : pass : keyMask.Xor(pass == null ? noiseKey : pass);

   RijndaelManaged rij = new RijndaelManaged
   {
     Key = dynamicSalt,
   };
   rij.IV = iv;
   if (input.Length % 16 == 0)
   {
     rij.Padding = PaddingMode.None;
   }
   CryptoStream cs = new CryptoStream(ms, rij.CreateEncryptor(), CryptoStreamMode.Write);
   cs.Write(input, 0, input.Length);
   cs.Close();

   return ms.ToArray();
   }

  /// <summary>
  /// Derives the same key as AesEncryptWithIv and decrypts, retrying without padding for
  /// whole-block plaintext.
  /// </summary>
  internal static byte[] AesDecryptWithIv(this byte[] input, byte[] pass, byte[] iv) // decrypt
   {
   MemoryStream ms = new  MemoryStream();
   if (noiseKey == null) // salt for key
   {
    noiseKey = NoiseKeySource.HexToBytes();
   }
   byte[] dynamicSalt = pass == null ? noiseKey : pass.Xor(noiseKey);

   RijndaelManaged rij = new RijndaelManaged { Key = dynamicSalt, };
   rij.IV = iv;
    CryptoStream cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Write);
    cs.Write(input, 0, input.Length);
    try
    {
     cs.Close();
    }
    catch (System.Security.Cryptography.CryptographicException exp)
    {
     ms = new MemoryStream();
     rij = new RijndaelManaged();
     rij.Key = dynamicSalt;
     rij.IV = iv;
     rij.Padding = PaddingMode.None;
     cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Write);
     cs.Write(input, 0, input.Length);
     cs.Close();
    }
   return ms.ToArray();
   }

  /// <summary>
  /// Derives the key as in AesEncryptWithKeyIv, with the same unpadded retry.
  /// </summary>
  internal static byte[] AesDecryptWithKeyIv(this byte[] input, byte[] pass, byte[] keyMask, byte[] iv) // decrypt
   {
   MemoryStream ms = new  MemoryStream();
   if (noiseKey == null) // salt for key
   {
    noiseKey = NoiseKeySource.HexToBytes();
   }
   byte[] dynamicSalt = keyMask == null ? pass == null ? noiseKey : pass : keyMask.Xor(pass == null ? noiseKey : pass);

    RijndaelManaged rij = new RijndaelManaged { Key = dynamicSalt, };
    rij.IV = iv;
    CryptoStream cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Write);
    cs.Write(input, 0, input.Length);
    try
    {
     cs.Close();
    }
    catch (System.Security.Cryptography.CryptographicException exp)
    {
     ms = new MemoryStream();
     rij = new RijndaelManaged { Key = dynamicSalt, };
     rij.IV = iv;
     rij.Padding = PaddingMode.None;
     cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Write);
     cs.Write(input, 0, input.Length);
     cs.Close();
    }
   return ms.ToArray();
   }

  /// <summary>
  /// Returns a new array in which each byte is input[i] ^ salt[i], for example 0x0F ^ 0xF0 = 0xFF;
  /// neither argument is changed.
  /// </summary>
  private static byte[] Xor(this byte[] input, byte[] salt)
   {
   if (input.Length != salt.Length)
   {
     throw new ArgumentException("The arrays must have the same length.");
   }

   byte[] dyn = new byte[input.Length];
   for (int i = 0; i < dyn.Length; i++)
   {
     dyn[i] = (byte)(input[i] ^ salt[i]);
   }

   return dyn;
   }

  /// <summary>
  /// Writes two lowercase hex digits per byte; reversed starts from the last byte. For example,
  /// {0x0A, 0xFF} with spaces gives "0a ff", and reversed gives "ff 0a". The final Trim drops the
  /// trailing space.
  /// </summary>
  private static string ToHex(this byte[] ba, bool spaces, bool reversed) // Byte Array to Hex
   {
   if (ba == null) throw new ArgumentNullException("ba", "The Byte Array can not be null.");

   string hex = string.Empty;
   if (reversed)
   {
     for (int i = ba.Length - 1; i >= 0; i--)
      {
       hex += ba[i].ToString("x2");
       if (spaces) hex += " ";
      }
   }
   else
   {
     foreach (byte b in ba)
     {
      hex += b.ToString("x2");
      if (spaces) hex += " ";
     }
   }
   return hex.Trim();
   }

  /// <summary>
  /// Convert.ToByte throws OverflowException for any char above 255, so only one-byte chars can be
  /// converted.
  /// </summary>
  private static byte[] ToByteArray(this string value) // string to Byte Array
   {
   if (value == null) throw new ArgumentNullException();
   char[] array = value.ToCharArray();
   byte[] rst = new byte[array.Length];
   for (int i = 0; i < array.Length; i++) rst[i] = Convert.ToByte(array[i]);
   return rst;
  }

  /// <summary>
  /// Spaces and '/' are removed before parsing, so "0a ff" gives {0x0A, 0xFF}; non-hex digits make
  /// Convert.ToByte throw FormatException.
  /// </summary>
  private static byte[] HexToBytes(this string hex) // Hex to Byte Array
   {
    if (hex == null) throw new ArgumentNullException();
    string hexString = hex;
    hexString = hexString.Replace(" ", string.Empty);
    hexString = hexString.Replace("/", string.Empty);
    if (hexString.Length % 2 != 0) throw new ArgumentException("The hex string must have an even length.");
    byte[] retval = new byte[hexString.Length / 2];
    for (int i = 0, j = 0; i < hexString.Length - 1; i += 2, j++)
        retval[j] = Convert.ToByte(hexString.Substring(i, 2), 16);
    return retval;
  }
 }

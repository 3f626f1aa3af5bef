/*
 * Encrypts and decrypts strings and byte arrays with RijndaelManaged, using keys built from
 * embedded string constants that are converted to bytes on first use and cached in static fields.
 * String encryption maps each char to one byte, encrypts with zero padding and returns uppercase
 * hex; decryption parses that hex, decrypts and strips trailing zero bytes. The byte-array methods
 * either choose a key by the encrypt flag or derive one by XOR with a caller key or mask. Every
 * decryptor retries with no padding when finalizing throws a CryptographicException.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
namespace PrineVio.NFC.Droid.BO
{
    internal static class EncryptionHelper
    {
        //***Set up encryption password
        private static byte[] _passwordBytes;
        private static string _passwordString = "ðôH+<–S=ÞÛ‹ŠµkÓ÷‹»ú òQ%e‘6Ð»+ßÒGêþ-û|¿.\\9µHp¶j’2ä–Ã­¥¨ÑË+°Úðí‡s¦aèÏ.¾ˆßÍ.»­?ïýK™‘ÏÜ ‘%Ö,aã";
        /// <summary>
        /// Converts one byte per char and caches the result, so every later call reuses the same
        /// array. Its length must be a valid AES key size of 16, 24 or 32 bytes for the Key setter
        /// to accept it.
        /// </summary>
        private static byte[] GetPwBytes()
        {
            if (_passwordBytes == null)
                _passwordBytes = ConvertToBytes(_passwordString);
            return _passwordBytes;
        }
        /// <summary>
        /// The unchecked casts keep only the low 16 bits of each constant. This gives the
        /// two-character separator that ConvertToString inserts between hex pairs and HexToBytes
        /// removes.
        /// </summary>
        private static string Separator() { unchecked { return (char)0x2fda37d4 + ""+(char)0x97e018cd ; } }

        #region String/byte arrays
        //Byte array XOR byte array
        private static byte[] Xor(this byte[] first, byte[] second)
        {
            // Both arrays must have the same length; for example, {0x0F,0xF0} XOR {0xFF,0xFF}
            // gives {0xF0,0x0F}.
            if (first.Length != second.Length) { throw new ArgumentException("Arrays must be of equal length."); }
            byte[] result = new byte[first.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(first[i] ^ second[i]);
            }
            return result;
        }

        //Byte array to hex string [Prettified]
        private static string ConvertToString(this byte[] bytes, bool prettify, bool reverse)
        {
            if (bytes == null) { throw new ArgumentNullException("Could not convert byte array to string.", "null"); }
            string result = string.Empty;
            // In reverse mode the last byte is written first, so {0x01,0xAB} becomes "AB01";
            // otherwise it becomes "01AB".
            if (reverse)
            {
                for (int i = bytes.Length - 1; i >= 0; i--)
                {
                    result += bytes[i].ToString("X2");
                    if (prettify) { result += Separator(); }
                }
            }
            else
            {
                foreach (byte b in bytes)
                {
                    result += b.ToString("X2");
                    if (prettify) { result += Separator(); }
                }
            }
            return result.Trim();
        }

        //String to byte array
        private static byte[] ConvertToBytes(this string input)
        {
            if (input == null) { throw new ArgumentNullException(); }
            char[] charArray = input.ToCharArray();
            byte[] result = new byte[charArray.Length];
            for (int i = 0; i < charArray.Length; i++)
            {
                // Convert.ToByte(char) throws an OverflowException for any char above 255, so
                // every input char must lie in the range 0 to 255; for example, 'A' becomes 0x41.
                result[i] = Convert.ToByte(charArray[i]);
            }
            return result;
        }


        //String/hexvalues to byte array
        private static byte[] HexToBytes(this string input)
        {
            if (input == null) { throw new ArgumentNullException(); }
            string textVals = input;
            // Separators and newlines are stripped first, so prettified or wrapped output from
            // ConvertToString parses back to the same bytes.
            textVals = textVals.Replace(Separator(), string.Empty);
            textVals = textVals.Replace("\n", string.Empty);
            // The check is made after stripping, so "0AF" throws here while "0A" plus a separator
            // plus "FF" is accepted.
            if (textVals.Length % 2 != 0) { throw new ArgumentException("Input must be 2 characters per byte."); }
            byte[] response = new byte[textVals.Length / 2];
            int j = 0;
            for(int i=0; i<textVals.Length-1; i+=2)
            {
                // Each pair is parsed as base 16, so "0AFF" gives {0x0A,0xFF}. A non-hex pair
                // throws a FormatException.
                response[j] = Convert.ToByte(textVals.Substring(i, 2), 16);
                j++;
            }
            return response;
        }
        #endregion

        #region Strings

        internal static string EncryptStr(this string plainText)
        {
            MemoryStream ms = new MemoryStream();
            var passwordBytes = GetPwBytes();
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = passwordBytes;
            // The IV is the key bytes in reverse order, and DecryptStr derives it the same way.
            algo.IV = passwordBytes.Reverse().ToArray();
            // Zero padding fills the final block with 0x00 bytes, which DecryptStr later removes
            // with TrimEnd.
            algo.Padding = PaddingMode.Zeros;
            CryptoStream cs = new CryptoStream(ms, algo.CreateEncryptor(), CryptoStreamMode.Write);
            // Because each char becomes exactly one byte, plainText.Length equals the byte count
            // written.
            cs.Write(ConvertToBytes(plainText), 0, plainText.Length);
            cs.Close();
            // The result is hex without separators; for example, the bytes {0x1F,0x02} become
            // "1F02".
            return ConvertToString(ms.ToArray(), false, false);
        }


        internal static string DecryptStr(this string secret)
        {
            MemoryStream ms = new MemoryStream();
            var passwordBytes = GetPwBytes();
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = passwordBytes;
            algo.IV = passwordBytes.Reverse().ToArray();
            algo.Padding = PaddingMode.Zeros;
            CryptoStream cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
            // The count secret.Length / 2 matches the parsed byte count only for plain hex as
            // EncryptStr returns it. Input with separators or newlines would give a count larger
            // than the array.
            cs.Write(HexToBytes(secret), 0, secret.Length / 2);
            // Close flushes the final block. If it throws, the whole input is decrypted again with
            // fresh stream and algorithm objects and no padding.
            try
            {
                 cs.Close();
            }
            catch (CryptographicException)
            {
                ms = new MemoryStream();
                algo = new RijndaelManaged();
                algo.Key = passwordBytes;
                algo.IV = passwordBytes.Reverse().ToArray();
                algo.Padding = PaddingMode.None;
                cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(HexToBytes(secret), 0, secret.Length / 2);
                cs.Close();
            }
            byte[] decryptBytes = ms.ToArray();
            // One byte per char, as ConvertToBytes wrote it; the zero padding is dropped.
            return Encoding.Latin1.GetString(decryptBytes).TrimEnd('\0');
        }

        #endregion

        /// <summary>
        /// Despite its name, key is not the AES key but the IV source. With encrypt true, _key2 is
        /// the key and the IV is key XOR _key2, so key must match _key2 in length. Otherwise _key1
        /// is the key and key is used directly as the IV. Both branches run an encryptor.
        /// </summary>
        internal static byte[] EncryptArr(this byte[] binary, byte[] key, bool encrypt)
        {
            MemoryStream ms = new MemoryStream();
            if (_key1 == null) _key1 = HexToBytes(_keyString1);
            if (_key2 == null) _key2 = HexToBytes(_keyString2);
            byte[] eff = encrypt ? _key2 : _key1;
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = eff;
            algo.IV = encrypt ? Xor(key, eff) : key;
            // Input that is a whole number of 16-byte blocks gets no padding, so the output has
            // the same length. Any other input keeps the default PKCS7 padding and rounds up; for
            // example, 20 bytes become 32.
            if (binary.Length % 16 == 0) algo.Padding = PaddingMode.None;
            CryptoStream cs = new CryptoStream(ms, algo.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(binary, 0, binary.Length);
            cs.Close();

            return ms.ToArray();
        }

        /// <summary>
        /// Uses the same key and IV choice as EncryptArr, so a pair of calls with the same key and
        /// flag round-trips. The first pass uses the default padding, which strips PKCS7 bytes.
        /// </summary>
        internal static byte[] DecryptArr(this byte[] binary, byte[] key, bool encrypt)
        {
            MemoryStream ms = new MemoryStream();
            if (_key1 == null) _key1 = HexToBytes(_keyString1);
            if (_key2 == null) _key2 = HexToBytes(_keyString2);
            byte[] eff = encrypt ? _key2 : _key1;
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = eff;
            algo.IV = encrypt ? Xor(key, eff) : key;
            CryptoStream cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(binary, 0, binary.Length);
            // Ciphertext written without padding usually fails the padding check here. The retry
            // then decrypts it with no padding and returns every block unchanged in length; for
            // example, 32 bytes in give 32 bytes out.
            try
            {
                cs.Close();
            }
            catch (CryptographicException)
            {
                ms = new MemoryStream();
                algo = new RijndaelManaged();
                algo.Key = eff;
                algo.IV = encrypt ? Xor(key, eff) : key;
                algo.Padding = PaddingMode.None;
                cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(binary, 0, binary.Length);
                cs.Close();
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Works like EncryptArr, except that with encrypt false the key is _AESKEYRFID20 instead
        /// of _key1.
        /// </summary>
        internal static byte[] EncryptArr20(this byte[] binary, byte[] key, bool encrypt)
        {
            MemoryStream ms = new MemoryStream();
            if (_AESKEYRFID20 == null) _AESKEYRFID20 = HexToBytes(_AESKEYStrRFID20);
            if (_key2 == null) _key2 = HexToBytes(_keyString2);
            byte[] eff = encrypt ? _key2 : _AESKEYRFID20;
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = eff;
            algo.IV = encrypt ? Xor(key, eff) : key;
            if (binary.Length % 16 == 0) algo.Padding = PaddingMode.None;
            CryptoStream cs = new CryptoStream(ms, algo.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(binary, 0, binary.Length);
            cs.Close();

            return ms.ToArray();
        }

        /// <summary>
        /// Mirrors EncryptArr20 for decryption, including the retry with no padding after a
        /// CryptographicException.
        /// </summary>
        internal static byte[] DecryptArr20(this byte[] binary, byte[] key, bool encrypt)
        {
            MemoryStream ms = new MemoryStream();
            if (_AESKEYRFID20 == null) _AESKEYRFID20 = HexToBytes(_AESKEYStrRFID20);
            if (_key2 == null) _key2 = HexToBytes(_keyString2);
            byte[] eff = encrypt ? _key2 : _AESKEYRFID20;
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = eff;
            algo.IV = encrypt ? Xor(key, eff) : key;
            CryptoStream cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(binary, 0, binary.Length);
            try
            {
                cs.Close();
            }
            catch (CryptographicException)
            {
                ms = new MemoryStream();
                algo = new RijndaelManaged();
                algo.Key = eff;
                algo.IV = encrypt ? Xor(key, eff) : key;
                algo.Padding = PaddingMode.None;
                cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(binary, 0, binary.Length);
                cs.Close();
            }
            return ms.ToArray();
        }

        /// <summary>
        /// The caller supplies the IV directly, and RijndaelManaged runs in its default CBC mode.
        /// With key null the AES key is _passwordBytes1; otherwise it is key XOR _passwordBytes1,
        /// so key must have the same length.
        /// </summary>
        internal static byte[] EncryptArrCBC(this byte[] binary, byte[] key, byte[] iv)
        {
            MemoryStream ms = new MemoryStream();
            if (_passwordBytes1 == null) _passwordBytes1 = ConvertToBytes(_passwordString1);
            byte[] eff = key == null ? _passwordBytes1 : Xor(key, _passwordBytes1);
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = eff;
            algo.IV = iv;
            // The padding rule is the same as in EncryptArr: no padding for whole blocks, PKCS7
            // for anything else.
            if (binary.Length % 16 == 0) algo.Padding = PaddingMode.None;
            CryptoStream cs = new CryptoStream(ms, algo.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(binary, 0, binary.Length);
            cs.Close();

            return ms.ToArray();
        }

        /// <summary>
        /// Here key replaces the password bytes instead of being XORed with them, and keyMask, when
        /// given, is XORed over that base. With both null the key is _passwordBytes1, and with only
        /// keyMask given it is keyMask XOR _passwordBytes1.
        /// </summary>
        internal static byte[] EncryptArrCBC(this byte[] binary, byte[] key, byte[] keyMask, byte[] iv)
        {
            MemoryStream ms = new MemoryStream();
            if (_passwordBytes1 == null) _passwordBytes1 = ConvertToBytes(_passwordString1);
            byte[] baseKey = key == null ? _passwordBytes1 : key;
            byte[] eff = keyMask == null ? baseKey : Xor(keyMask, baseKey);
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = eff;
            algo.IV = iv;
            if (binary.Length % 16 == 0) algo.Padding = PaddingMode.None;
            CryptoStream cs = new CryptoStream(ms, algo.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(binary, 0, binary.Length);
            cs.Close();

            return ms.ToArray();
        }

        /// <summary>
        /// Derives the key exactly as the three-argument EncryptArrCBC does, so both must receive
        /// the same key and IV.
        /// </summary>
        internal static byte[] DecryptArrCBC(this byte[] binary, byte[] key, byte[] iv)
        {
            MemoryStream ms = new MemoryStream();
            if (_passwordBytes1 == null) _passwordBytes1 = ConvertToBytes(_passwordString1);
            byte[] eff = key == null ? _passwordBytes1 : Xor(key, _passwordBytes1);
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = eff;
            algo.IV = iv;
            CryptoStream cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(binary, 0, binary.Length);
            // On a padding failure the input is decrypted again from scratch with no padding, as
            // in DecryptArr.
            try
            {
                cs.Close();
            }
            catch (CryptographicException)
            {
                ms = new MemoryStream();
                algo = new RijndaelManaged();
                algo.Key = eff;
                algo.IV = iv;
                algo.Padding = PaddingMode.None;
                cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(binary, 0, binary.Length);
                cs.Close();
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Builds the key the same way as the four-argument EncryptArrCBC, then follows the same
        /// retry path as the other decryptors.
        /// </summary>
        internal static byte[] DecryptArrCBC(this byte[] binary, byte[] key, byte[] keyMask, byte[] iv)
        {
            MemoryStream ms = new MemoryStream();
            if (_passwordBytes1 == null) _passwordBytes1 = ConvertToBytes(_passwordString1);
            byte[] baseKey = key == null ? _passwordBytes1 : key;
            byte[] eff = keyMask == null ? baseKey : Xor(keyMask, baseKey);
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = eff;
            algo.IV = iv;
            CryptoStream cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(binary, 0, binary.Length);
            try
            {
                cs.Close();
            }
            catch (CryptographicException)
            {
                ms = new MemoryStream();
                algo = new RijndaelManaged();
                algo.Key = eff;
                algo.IV = iv;
                algo.Padding = PaddingMode.None;
                cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(binary, 0, binary.Length);
                cs.Close();
            }

            return ms.ToArray();
        }

        #region Variants

        //***Set up encryption password
        private static byte[] _passwordBytes1;
        /// <summary>
        /// The CBC methods convert this one byte per char, so its length sets their key size. Any
        /// caller key or mask must have that same length for Xor.
        /// </summary>
        private static string _passwordString1 = "PrineVio!@$42019";

        //***Set up encryption key
        private static byte[] _key1;
        /// <summary>
        /// This is parsed by HexToBytes rather than ConvertToBytes, on first use by EncryptArr or
        /// DecryptArr. After separators and newlines are removed, it must therefore be an
        /// even-length run of hex digits.
        /// </summary>
        private static string _keyString1 = "_§ù7û8Ö-Ñ@2á¯ß¡¶^£¼¯/ÚÈ¡²ÉÚýÝÉù¸üÉÙÓÄÞØÌÈà!¯µÙøÚÊîÙÕñô¨ªÕÁÙé²Ôáç« ö·Ýªª¹Ñð¸õ¼±";

        //***Set up encryption key
        private static byte[] _key2;
        private static string _keyString2 = "g¾%ïã{r·\u0084=\u0089ÁZ\u0093UÓ8Ý¼Dê\u008e| ¶Æi%9\u008a\u0084\u0083\u0091åñ¾W\u009fÑ\u0091Ýí\u0091µ\u0094}ì{Gr\u0088ÝÌ\"þYÃÆéÃì¤´Só";

        //***Set up encryption key
        private static byte[] _AESKEYRFID20;
        /// <summary>
        /// This is also parsed by HexToBytes, on first use by EncryptArr20 or DecryptArr20, so the
        /// same hex rules apply.
        /// </summary>
        private static string _AESKEYStrRFID20 = "!@FM#Tec%2019^:K&;X*;PR(@![!A-0/DJ$g22}}|?>!!3K=)M@;H)<J*@10IARFID20SPECIAL>]}<{0J%!%-0/";

        #endregion
    }
}

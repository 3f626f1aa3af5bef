/*
 * Random helpers: a numeric id drawn from a shared non-cryptographic Random, and a digit code
 * drawn from a cryptographic generator.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PrineVio.NFC.Droid.Utilities
{
    public class Utils
    {
        public static Random _random = new Random();

        private static readonly RandomNumberGenerator _secureRandom = RandomNumberGenerator.Create();

        public static int RandomNumber(int min, int max)
        {
            return _random.Next(min, max);
        }

        /// <summary>
        /// The first digit is drawn from 1–9 and the rest from 0–9, so the parsed number keeps
        /// exactly length digits; up to 19 digits always fit a ulong.
        /// </summary>
        public static UInt64 GenerateUid(int length)
        {
            StringBuilder uid = new StringBuilder();

            for(int i = 0; i < length; i++)
                uid.Append(_random.Next(i == 0 ? 1 : 0, 10));
            
            return ulong.Parse(uid.ToString());
        }

        public static string GenerateMasterCode(int length)
        {
            StringBuilder code = new StringBuilder();
            byte[] buffer = new byte[1];

            for(int i = 0; i < length; i++)
            {
                // Bytes 250–255 are redrawn, so each digit 0–9 maps to exactly 25 of the accepted
                // values 0–249 and all digits are equally likely.
                do
                {
                    _secureRandom.GetBytes(buffer);
                }
                while (buffer[0] >= 250);

                code.Append(buffer[0] % 10);
            }
            
            return code.ToString();
        }
    }
}

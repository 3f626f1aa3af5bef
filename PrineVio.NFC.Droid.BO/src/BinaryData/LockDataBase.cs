/*
 * Checks and deserializes lock data stored as a byte array whose last two bytes are a CRC-16 of
 * everything before them. Only when that check passes are the remaining bytes read as UTF-8 JSON
 * into the requested subclass. A private helper decompresses a gzip byte array fully into memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PrineVio.NFC.Droid.BO.Exceptions;
using PrineVio.NFC.Droid.BO.Helpers;
using Newtonsoft.Json;

namespace PrineVio.NFC.Droid.BO.BinaryData
{
    public class LockDataBase
    {
        public LockDataBase()
        {
        }

        public List<byte[]> Commands { get; set; }

        public static T FromByteArray<T>(byte[] fromByteArray) where T: LockDataBase
        {
            // The final two bytes are the stored checksum and the rest is the JSON payload. The
            // expected value comes from BitConverter, so its byte order is the platform's, which
            // is low byte first on little-endian hardware.
            var data = fromByteArray.Take(fromByteArray.Length - 2).ToArray();
            var crc = fromByteArray.Skip(fromByteArray.Length - 2).ToArray();
            var expectedCrc = BitConverter.GetBytes(data.CRC16());
            // A mismatch throws InvalidDataCrcException before any JSON parsing takes place.
            if (!expectedCrc.SequenceEqual(crc))
            {
                throw new InvalidDataCrcException();
            }
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }
        private static byte[] Unzip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var gs = new GZipStream(msi, CompressionMode.Decompress))
            using (var mso = new MemoryStream())
            {
                // Copies the whole decompressed stream, so the result is limited only by available
                // memory.
                gs.CopyTo(mso);
                return mso.ToArray();
            }
        }
    }
}

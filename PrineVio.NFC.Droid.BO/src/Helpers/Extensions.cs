/*
 * Byte-level helpers for the NFC payloads: converting DateTime to and from second or minute counts
 * since a fixed epoch, turning hex and character strings into bytes, a CRC-16 checksum, array
 * padding, and single-bit tests and edits. The time encoders and the decoder share the same epoch.
 * PadRight widens short fields to the four bytes that BitConverter.ToUInt32 needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrineVio.NFC.Droid.BO.Helpers
{
	public static class Extensions
	{
		public static DateTime ToDateTimeAsSeconds(this byte[] data, bool lsbFirst)
		{
			if (data == null) { throw new ArgumentNullException("data", "The data must not be null"); }

			UInt32 seconds = 0;

			// With lsbFirst the padded bytes are read as they stand; for example, 10 00 00 00
			// gives 16 seconds past the epoch on a little-endian host.
			if (lsbFirst) { seconds = BitConverter.ToUInt32(data.PadRight(4, (byte)0), 0); }
			else { seconds = BitConverter.ToUInt32(data.PadRight(4, (byte)0).Reverse().ToArray(), 0); }

			return new DateTime(2010, 1, 1, 0, 0, 0).AddSeconds(seconds);
		}

		public static string ToHexString(this byte[] data, bool splitBytes, bool lsbFirst)
		{
			if (data == null) { return "null"; }

			StringBuilder sb = new StringBuilder();

			if (lsbFirst)
			{
				// lsbFirst walks the array backwards so the last byte prints first, e.g.
				// {0x01,0xAB} gives "AB01"; with splitBytes a space follows every byte, including
				// the last.
				for (Int32 i = (data.Length - 1); i >= 0; i--)
				{
					sb.Append(data[i].ToString("X2"));
					if (splitBytes) { sb.Append(' '); }
				}
			}
			else
			{
				foreach (Byte b in data)
				{
					sb.Append(b.ToString("X2"));
					if (splitBytes) { sb.Append(' '); }
				}
			}

			return sb.ToString();
		}

		public static bool IsNullOrEmpty(this byte[] arg)
		{
			return (arg == null || arg.Length == 0);
		}

		public static bool IsNullOrEmpty(this IList<byte[]> arg)
		{
			return (arg == null || arg.Count == 0);
		}

		public static byte[] HttpResponseContentToByteArray(this string arg)
		{
			IList<byte> result = new List<byte>();
			// Removes the status-line prefix and the JSON wrapper, which leaves decimal numbers
			// separated by commas, e.g. {"Data":[1,255]} becomes {1,255}; an empty list leaves one
			// empty string, and Convert.ToByte throws on it.
			string[] stringResult = arg.Replace("HTTP/1.1 200 ", string.Empty).Replace("{\"Data\":[", string.Empty).Replace("]}", string.Empty).Split(',');
			foreach (var item in stringResult)
			{
				result.Add(Convert.ToByte(item));
			}
			return result.ToArray();
		}

		/// <summary>
		/// Bit-serial CRC-16 in reflected form: it starts from zero and handles each byte least
		/// significant bit first, shifting right and XORing in 0xA001 whenever the outgoing bit
		/// differs from the data bit; no final XOR is applied, and an empty array returns 0.
		/// </summary>
		public static UInt16 CRC16(this byte[] data)
		{
			UInt16 crc, temp;
			int noClock, flag;
			UInt16 polynom = 0xA001;
			crc = 0;
			temp = 0;

			for (noClock = 0; noClock < data.Length; noClock++)
			{
				temp = data[noClock];

				for (flag = 0; flag < 8; flag++)
				{
					crc = ((temp ^ crc) & 1) == 1 ? (UInt16)((crc >> 1) ^ polynom) : (UInt16)(crc >> 1);
					temp >>= 1;
				}
			}

			return crc;
		}

		public static T[] PadRight<T>(this T[] data, int totalLength, T padWith)
		{
			int missing = totalLength - data.Length;
			// When the array is already long enough, the same instance is returned rather than a
			// copy; otherwise a new array is built, e.g. {1,2,3} padded to 4 with 0 gives
			// {1,2,3,0}.
			if (missing <= 0) { return data; }

			T[] padding = new T[missing];
			for (int l = 0; l < missing; l++)
			{
				padding[l] = padWith;
			}

			return data.Concat(padding).ToArray();
		}

		public static T[] PadLeft<T>(this T[] data, int totalLength, T padWith)
		{
			// Like PadRight, but the filler goes in front, e.g. {1,2} to length 4 gives {0,0,1,2}.
			int missing = totalLength - data.Length;
			if (missing <= 0) { return data; }

			T[] padding = new T[missing];
			for (int l = 0; l < missing; l++)
			{
				padding[l] = padWith;
			}

			return padding.Concat(data).ToArray();
		}

		public static bool IsBitSet(this byte value, byte bitToCheck)
		{
			if (bitToCheck > 7) { throw new ArgumentOutOfRangeException("The argument bitToCheck must be in the range between 0 and 7"); }

			// Math.Pow gives the single-bit mask, e.g. bit 3 gives 8, so 0x0C reports true.
			byte result = (byte)Math.Pow(2, bitToCheck);

			return ((value & result) == result);
		}

		public static byte SetBit(this byte value, int bitToSet)
		{
			if (bitToSet >= 0 && bitToSet <= 7)
			{
				return (byte)(value | (byte)(Math.Pow(2, bitToSet)));
			}

			throw new ArgumentException("bitNumber: " + bitToSet + " || The argument bitToSet must be in the range between 0 and 7");
		}

		public static byte ResetBit(this byte value, int bitToReset)
		{
			if (bitToReset >= 0 && bitToReset <= 7)
			{
				// Clears one bit by ANDing with the inverted mask, e.g. 0x0F with bit 0 gives
				// 0x0E.
				return (byte)(value & ~((byte)(Math.Pow(2, bitToReset))));
			}

			throw new ArgumentException("bitNumber: " + bitToReset + " || The argument bitToSet must be in the range between 0 and 7");
		}

		public static byte[] ToByteArrayAsSeconds(this DateTime dateTime, bool lsbFirst)
		{
			DateTime startDateTime = new DateTime(2010, 1, 1, 0, 0, 0);
			// Times at or before the epoch encode as four zero bytes, and times at or past the
			// upper limit as four 0xFF bytes, so the UInt32 cast below only sees in-range spans.
			if (dateTime <= startDateTime) { return BitConverter.GetBytes((UInt32)0); }
			DateTime endDateTime = new DateTime(2146, 2, 7, 6, 28, 15);
			if (dateTime >= endDateTime) { return new byte[] { 255, 255, 255, 255 }; }

			var data = BitConverter.GetBytes((UInt32)((dateTime - startDateTime).TotalSeconds));
			if (!lsbFirst) { data = data.Reverse().ToArray(); }

			return data;
		}

		public static byte[] ToByteArrayAsMinutes(this DateTime dateTime, bool lsbFirst)
		{
			DateTime startDateTime = new DateTime(2010, 1, 1, 0, 0, 0);
			if (dateTime <= startDateTime) { return BitConverter.GetBytes((UInt32)0); }
			DateTime endDateTime = new DateTime(2041, 11, 24, 20, 15, 0);
			if (dateTime >= endDateTime) { return new byte[] { 255, 255, 255, 255 }; }

			var data = BitConverter.GetBytes((UInt32)((dateTime - startDateTime).TotalMinutes));
			if (!lsbFirst) { data = data.Reverse().ToArray(); }

			return data;
		}

		public static byte[] ToByteArrayFromHex(this string value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}

			string converted = value;
			converted = converted.Replace(" ", string.Empty);
			converted = converted.Replace("-", string.Empty);

			if (converted.Length % 2 != 0)
			{
				throw new ArgumentException("The hex string must be divisible by 2");
			}

			byte[] result = new byte[converted.Length / 2];
			// Separators are removed first, so "0A-FF" and "0A FF" both give {0x0A,0xFF}; any pair
			// that is not hex makes Convert.ToByte throw.
			for (int i = 0, j = 0; i < converted.Length - 1; i += 2)
			{
				result[j] = Convert.ToByte(converted.Substring(i, 2), 16);
				j++;
			}

			return result;
		}

		public static byte[] ToByteArray(this string value)
		{
			if (value == null) { throw new ArgumentNullException(); }

			char[] chars = value.ToCharArray();
			byte[] bytes = new byte[chars.Length];
			for (int l = 0; l < chars.Length; l++)
			{
				// Convert.ToByte takes the char's code unit, so any character above 255 throws
				// OverflowException.
				bytes[l] = Convert.ToByte(chars[l]);
			}

			return bytes;
		}

		public static byte[] ToSecoloPINCode(this string obj)
		{
			// A blank code becomes FFFF; the digits are then padded with F to eight hex characters
			// and parsed, e.g. "1234" becomes 0x1234FFFF, returned in BitConverter byte order.
			return BitConverter.GetBytes(Convert.ToUInt32((string.IsNullOrEmpty(obj.Trim()) ? "FFFF" : obj.Trim()).PadRight(8, 'F'), 16));
		}
	}
}

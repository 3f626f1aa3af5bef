/*
 * Holds a key given at construction and uses it for CBC encryption and decryption through
 * EncryptionHelper. Each call derives the IV from a serial number and a system id, so both
 * directions rebuild the same IV from the same inputs.
 */
using System;
using System.Linq;

namespace PrineVio.NFC.Droid.BO.Helpers
{
	public class SymmetricEncryption
	{
		private byte[] _seed;

		public SymmetricEncryption(byte[] randomData)
		{
			_seed = randomData;
		}

		public byte[] Encrypt(byte[] data, uint serialNumber, uint systemId)
		{
			byte[] result = null;

			try
			{
				// The IV is 16 bytes: the serial number's four bytes twice, then two zero bytes,
				// then the first three BitConverter bytes of systemId twice.
				byte[] iv = System.BitConverter.GetBytes(serialNumber).Concat(System.BitConverter.GetBytes(serialNumber)).Concat(new byte[2]).Concat(System.BitConverter.GetBytes(systemId).Take(3)).Concat(System.BitConverter.GetBytes(systemId).Take(3)).ToArray();

				result = EncryptionHelper.EncryptArrCBC(data, _seed, null, iv);
			}
			catch (Exception)
			{
				// A bare throw passes on the caught exception with its stack trace unchanged.
				throw;
			}

			return result;
		}

		public byte[] Decrypt(byte[] data, uint serialNumber, uint systemId)
		{
			byte[] result = null;

			try
			{
				byte[] iv = System.BitConverter.GetBytes(serialNumber).Concat(System.BitConverter.GetBytes(serialNumber)).Concat(new byte[2]).Concat(System.BitConverter.GetBytes(systemId).Take(3)).Concat(System.BitConverter.GetBytes(systemId).Take(3)).ToArray();

				result = EncryptionHelper.DecryptArrCBC(data, _seed, null, iv);
			}
			catch (Exception)
			{
				throw;
			}

			return result;
		}
	}
}

/*
 * Thrown by LockDataBase.FromByteArray when the trailing two-byte checksum does not match the data
 * before it.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class InvalidDataCrcException : LocalizedException
    {
        public InvalidDataCrcException()
        {
        }

        public InvalidDataCrcException(String message) : base(message)
        {
        }

        public InvalidDataCrcException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

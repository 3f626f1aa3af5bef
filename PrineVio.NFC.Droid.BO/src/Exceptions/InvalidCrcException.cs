/*
 * Thrown by DTPHandler.CreateDTPCommand when an unencrypted frame's stored CRC differs from the
 * recomputed one.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class InvalidCrcException : LocalizedException
    {
        public InvalidCrcException()
        {
        }

        public InvalidCrcException(String message) : base(message)
        {
        }

        public InvalidCrcException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

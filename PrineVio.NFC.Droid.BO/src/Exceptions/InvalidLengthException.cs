/*
 * Thrown by DTPHandler for a malformed buffer and for an unencrypted frame whose data is shorter
 * than its declared length.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class InvalidLengthException : LocalizedException
    {
        public InvalidLengthException()
        {
        }

        public InvalidLengthException(String message) : base(message)
        {
        }

        public InvalidLengthException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

/*
 * An exception type that derives from LocalizedException. Inside this namespace the name resolves
 * to this class rather than System.InvalidOperationException.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class InvalidOperationException : LocalizedException
    {
        public InvalidOperationException()
        {
        }

        public InvalidOperationException(String message) : base(message)
        {
        }

        public InvalidOperationException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

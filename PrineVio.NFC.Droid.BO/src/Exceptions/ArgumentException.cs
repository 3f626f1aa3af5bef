/*
 * An exception type that derives from LocalizedException. Inside this namespace the name resolves
 * to this class rather than System.ArgumentException.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class ArgumentException : LocalizedException
    {
        public ArgumentException()
        {
        }

        public ArgumentException(String message) : base(message)
        {
        }
        
        public ArgumentException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

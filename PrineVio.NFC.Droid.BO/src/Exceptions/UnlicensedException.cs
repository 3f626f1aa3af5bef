/*
 * An exception that derives from LocalizedException, with the usual message and inner-exception
 * constructors passed through to the base.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class UnlicensedException : LocalizedException
    {
        public UnlicensedException()
        {
        }

        public UnlicensedException(String message) : base(message)
        {
        }
        
        public UnlicensedException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

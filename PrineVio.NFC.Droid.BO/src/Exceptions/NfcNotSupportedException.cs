/*
 * A not-supported exception that derives from LocalizedException, with the usual message and
 * inner-exception constructors passed to the base.
 */
using System;

namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class NfcNotSupportedException : LocalizedException
    {
        public NfcNotSupportedException()
        {
        }

        public NfcNotSupportedException(String message) : base(message)
        {
        }

        public NfcNotSupportedException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

/*
 * A communication exception that derives from LocalizedException, with the usual message and
 * inner-exception constructors passed through to the base.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class CommunicationException : LocalizedException
    {
        public CommunicationException()
        {
        }

        public CommunicationException(String message) : base(message)
        {
        }

        public CommunicationException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

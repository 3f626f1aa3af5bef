/*
 * An exception that derives from LocalizedException, offering the standard parameterless, message,
 * and message-with-inner-exception constructors.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class RegistrationExpiredException : LocalizedException
    {
        public RegistrationExpiredException()
        {
        }

        public RegistrationExpiredException(String message) : base(message)
        {
        }
        
        public RegistrationExpiredException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

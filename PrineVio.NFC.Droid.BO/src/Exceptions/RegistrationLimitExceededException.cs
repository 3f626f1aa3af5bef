/*
 * An exception that derives from LocalizedException, offering the standard parameterless, message,
 * and message-with-inner-exception constructors passed to the base class.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{  
    public class RegistrationLimitExceededException : LocalizedException
    {
        public RegistrationLimitExceededException()
        {
        }

        public RegistrationLimitExceededException(String message) : base(message)
        {
        }

        public RegistrationLimitExceededException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}

/*
 * An exception that derives from LocalizedException and carries two readonly strings,
 * currentSystemId and systemId, passed in that order before the message. Both are set only by the
 * three-argument constructor, and the other two constructors leave them null.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class InvalidSystemIdException : LocalizedException
    {
        readonly string currentSystemId;
        readonly string systemId;

        public InvalidSystemIdException()
        {
        }

        public InvalidSystemIdException(string currentSystemId, string systemId, String message) : base(message)
        {
            this.currentSystemId = currentSystemId;
            this.systemId = systemId;
        }

        public InvalidSystemIdException(String message, Exception inner) : base(message, inner)
        {
        }

        public string CurrentSystemId
        {
            get { return currentSystemId; }
        }
        public string SystemId
        {
            get { return systemId; }
        }
    }
}

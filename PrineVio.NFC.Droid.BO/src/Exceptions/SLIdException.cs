/*
 * An exception that derives from LocalizedException and carries two strings. The constructor's
 * first argument, lockerSLId, is exposed as currentSLId (lowercase c), and the second as SLId.
 * Both stay null unless the three-argument constructor is used.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class SLIdException : LocalizedException
    {
        readonly string currentSlId;
        readonly string slId;

        public SLIdException()
        {
        }

        public SLIdException(string lockerSLId, string SLId, String message) : base(message)
        {
            this.currentSlId = lockerSLId;
            this.slId = SLId;
        }

        public SLIdException(String message, Exception inner) : base(message, inner)
        {
        }

        public string currentSLId
        {
            get { return currentSlId; }
        }
        public string SLId
        {
            get { return slId; }
        }
    }
}

/*
 * An exception that derives from LocalizedException and can carry an SLId string with its message.
 * The (SLId, message) constructor is the only one that stores it, and every other constructor
 * leaves SLId null.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class ContainerSubmissionNotCorrectableException : LocalizedException
    {
        readonly string slId;

        public ContainerSubmissionNotCorrectableException()
        {
        }

        public ContainerSubmissionNotCorrectableException(string SLId, String message) : base(message)
        {
            this.slId = SLId;
        }

        public ContainerSubmissionNotCorrectableException(String message, Exception inner) : base(message, inner)
        {
        }

        public string SLId
        {
            get { return slId; }
        }
    }
}

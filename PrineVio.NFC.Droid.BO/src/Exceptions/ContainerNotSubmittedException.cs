/*
 * An exception that derives from LocalizedException and carries two strings, CurrentSLId and
 * Status, in that order before the message. They have private setters and are assigned only by the
 * three-argument constructor, so with the other constructors both stay null.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class ContainerNotSubmittedException : LocalizedException
    {
        string currentSLId;
        string status;

        public ContainerNotSubmittedException()
        {
        }

        public ContainerNotSubmittedException(string currentSLId, string status, String message) : base(message)
        {
            CurrentSLId = currentSLId;
            Status = status;
        }

        public ContainerNotSubmittedException(String message, Exception inner) : base(message, inner)
        {
        }

        public string CurrentSLId { get => currentSLId; private set => currentSLId = value; }
        public string Status { get => status; private set => status = value; }
    }
}

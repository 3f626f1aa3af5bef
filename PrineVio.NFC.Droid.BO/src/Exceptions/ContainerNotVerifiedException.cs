/*
 * An exception that derives from LocalizedException and carries a readonly SLId and Status, passed
 * before the message. Both are assigned only by the three-string constructor and stay null when
 * the parameterless or inner-exception constructor is used.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class ContainerNotVerifiedException : LocalizedException
    {
        readonly string slId;
        readonly string status;

        public ContainerNotVerifiedException()
        {
        }

        public ContainerNotVerifiedException(string SLId, string status, string message) : base(message)
        {
            slId = SLId;
            this.status = status;
        }

        public ContainerNotVerifiedException(String message, Exception inner) : base(message, inner)
        {
        }

        public string SLId
        {
            get { return slId; }
        }
        public string Status
        {
            get { return status; }
        }
    }
}

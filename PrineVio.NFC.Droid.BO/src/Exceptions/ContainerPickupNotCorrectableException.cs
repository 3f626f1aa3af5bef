/*
 * An exception that derives from LocalizedException and can carry an SLId string. Only the (SLId,
 * message) constructor stores it, and the parameterless and inner-exception constructors leave
 * SLId null.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class ContainerPickupNotCorrectableException : LocalizedException
    {
        readonly string slId;

        public ContainerPickupNotCorrectableException()
        {
        }

        public ContainerPickupNotCorrectableException(string SLId, String message) : base(message)
        {
            this.slId = SLId;
        }

        public ContainerPickupNotCorrectableException(String message, Exception inner) : base(message, inner)
        {
        }

        public string SLId
        {
            get { return slId; }
        }
    }
}

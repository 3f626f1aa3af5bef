/*
 * An exception that derives from LocalizedException and can carry an SLId string next to its
 * message. Only the (SLId, message) constructor sets SLId, and the other constructors leave it
 * null.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class ContainerAlreadyRegisteredException : LocalizedException
    {
        readonly string slId;

        public ContainerAlreadyRegisteredException()
        {
        }

        public ContainerAlreadyRegisteredException(string SLId, String message) : base(message)
        {
            slId = SLId;
        }
        
        public ContainerAlreadyRegisteredException(String message, Exception inner) : base(message, inner)
        {
        }
        public string SLId
        {
            get { return slId; }
        }
    }
}

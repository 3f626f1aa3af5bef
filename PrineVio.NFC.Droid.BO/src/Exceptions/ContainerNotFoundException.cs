/*
 * An exception that derives from LocalizedException and can carry an SLId string with its message.
 * SLId is set only by the (SLId, message) constructor and stays null otherwise.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class ContainerNotFoundException : LocalizedException
    {
        readonly string slId;

        public ContainerNotFoundException()
        {
        }

        public ContainerNotFoundException(string SLId, String message) : base(message)
        {
            slId = SLId;
        }

        public ContainerNotFoundException(String message, Exception inner) : base(message, inner)
        {
        }

        public string SLId
        {
            get { return slId; }
        }
    }
}

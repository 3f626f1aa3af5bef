/*
 * An exception that derives from LocalizedException and carries an optional SLId. Only the
 * two-string constructor assigns SLId, and the parameterless and inner-exception constructors
 * leave it null.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class ContainerNotRegisteredException : LocalizedException
    {
        readonly string slId;

        public ContainerNotRegisteredException()
        {
        }

        public ContainerNotRegisteredException(string SLId, String message) : base(message)
        {
            slId = SLId;
        }
         
        public ContainerNotRegisteredException(String message, Exception inner) : base(message, inner)
        {
        }

        public string SLId
        {
            get { return slId; }
        }
    }
}

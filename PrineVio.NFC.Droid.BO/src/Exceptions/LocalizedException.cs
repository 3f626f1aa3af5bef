/*
 * The base class for this namespace's exceptions. It adds a LockData property, which no
 * constructor sets and which stays null until assigned after construction.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class LocalizedException : Exception
    {
        LockData lockData;

        public LocalizedException()
        {
        }

        public LocalizedException(String message) : base(message)
        {
        }

        public LocalizedException(String message, Exception inner) : base(message, inner)
        {
        }

        public LockData LockData { get => lockData; set => lockData = value; }
    }
}

namespace PrineVio.NFC.Droid.App.Helpers
{
    /// <summary>
    /// defines the type of a message to show
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Kinds of message to show; Exception is separate from Error.
        /// </summary>
        Error,
        Success,
        Info,
        Warning,
        Unknown,
        Exception
    }
}

namespace PrineVio.NFC.Droid.App.Helpers
{
    /// <summary>
    ///     Constant class is used to create constant objects so they can be injected where needed.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Name of the folder under the app files path that holds the app data.
        /// </summary>
        public const string FILES_DIRECTORY_NAME = "PrineVio_Data";

        public const string API_TOKEN_FILE_NAME = "NFC_Module_Retail_Api_Token.txt";

        /// <summary>
        /// Where LogService uploads the zipped log files: the PRINEVIO_LOG_SERVER_URL variable of
        /// the app's environment (on Android set from the project's environment file), else a
        /// placeholder.
        /// </summary>
        public static readonly string LogServerUrl = System.Environment.GetEnvironmentVariable("PRINEVIO_LOG_SERVER_URL") ?? "https://logs.example.invalid/upload";

        /// <summary>
        /// Intent keys under which LogService gets the logger's folder and file prefix.
        /// </summary>
        public const string IntentLogLocation = "LogLocation";
        public const string IntentFilePrefix = "LogFilePrefix";

    }
}

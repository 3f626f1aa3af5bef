using PrineVio.NFC.Droid.App;
using PrineVio.NFC.Droid.Utilities;
using Xamarin.Essentials;
using System.IO;
using static System.IO.Directory;

namespace PrineVio.NFC.Droid.App.Helpers
{
    public class FileSystemHelper
    {
        public FileSystemHelper()
        {
        }

        /// <summary>
        /// This static method is used to create and return the path inside the app files directory.
        /// </summary>
        /// <returns>string: Path</returns>
        internal static string GetApiTokenFilePath()
        {
            // The token file lives in the data folder, which is created when missing.
            var folder = CreateDirectory(Path.Combine(PrineVio.NFC.Droid.Utilities.FileSystem.GetAppFilesPath(AppInfo.PackageName), Constants.FILES_DIRECTORY_NAME));
            return Path.Combine(folder.FullName, Constants.API_TOKEN_FILE_NAME);
        }
    }
}

/*
 * Prepares a per-app folder named Android/data/ plus the app name under external storage, and
 * copies a bundled raw resource into it. GetAppFilesPath creates the folder as hidden under a
 * class-wide lock, logging and then rethrowing any failure. GenerateFileFromRawResource builds the
 * same path itself, creates it without the lock, and writes the file beside an empty .nomedia
 * marker.
 */
using Android.App;
using Android.OS;
using BRIDALIA.Loggers;
using System;
using System.IO;

namespace PrineVio.NFC.Droid.Utilities
{
    public class FileSystem
    {
        /// <summary>
        /// Serialises the exists-then-create step in GetAppFilesPath, so concurrent callers don't
        /// both try to create and mark the folder.
        /// </summary>
        static object syncObject = new object();

        public static string GetAppFilesPath(string appName)
        {
            var directory = string.Empty;

            try
            {
                var storagePath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;

                directory = Path.Combine(storagePath, "Android/data/" + appName);

                lock(syncObject)
                if (!Directory.Exists(directory))
                {
                    var directoryInfo = Directory.CreateDirectory(directory);

                    //Hides the app directories and files for prevent direct file manipulation
                    directoryInfo.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("ERROR in: IO -> GetAppDirectory", ex);
                throw;
            }

            return directory;
        }

        public static void GenerateFileFromRawResource(string fileName, string appName, int resourceId)
        {
            string filesDir = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android/data/" + appName);

            if (!Directory.Exists(filesDir))
                Directory.CreateDirectory(filesDir);

            var filePath = Path.Combine(filesDir, fileName);
            var noMediaFilePath = Path.Combine(filesDir, ".nomedia");

            // If either the target file or the .nomedia marker is missing, both are rewritten, and
            // FileMode.Create overwrites any existing copy.
            if (!File.Exists(filePath) || !File.Exists(noMediaFilePath))
            {
                Stream ins = Application.Context.Resources.OpenRawResource(resourceId);

                using (FileStream outfile = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    // Copies in 256-byte chunks until Read returns 0, writing only the bytes
                    // actually read, so a short last chunk is not padded.
                    int bufferSize = 256;
                    byte[] buffer = new byte[bufferSize];

                    int bytesRead = ins.Read(buffer, 0, bufferSize);

                    while (bytesRead > 0)
                    {
                        outfile.Write(buffer, 0, bytesRead);
                        bytesRead = ins.Read(buffer, 0, bufferSize);
                    }

                    ins.Close();
                    outfile.Close();
                }

                // An empty .nomedia file tells the Android media scanner to skip this folder.
                System.IO.File.WriteAllText(noMediaFilePath, string.Empty);
            }
        }
    }
}

/*
 * Static logging facade that filters messages by a global minimum level, formats each one as a
 * timestamped line, and either appends it to a per-day text file or buffers it in memory. Each
 * public Log method goes through the lazily created instance to WriteMessage or WriteException,
 * which apply the level filter and then call WriteToFile. WriteToFile and FlushToDisk share one
 * static lock, so buffered and direct writes never interleave. In memory mode, entries stay in a
 * list until FlushToDisk appends them to the file and empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace BRIDALIA.Loggers
{
    public class ApplicationLogger
    {
        /// <summary>
        /// Minimum level that gets written; an entry passes when its numeric value is at least this
        /// one, so the default DEBUG drops VERBOSE and TRACE but keeps DEBUG through ERROR.
        /// </summary>
        public static LogLevel Level { get; set; } = LogLevel.DEBUG;
        public static string LogPrefix { get; set; } = "PrineVio";

        /// <summary>
        /// Severity rises with the numeric value, which the &gt;= comparisons rely on; ALL at zero
        /// lets every level through, while Off is tested explicitly before any comparison.
        /// </summary>
        [Flags]
        public enum LogLevel : byte
        {
            Off = 0xFF,
            VERBOSE = 0x1,
            TRACE = 0x2,
            DEBUG = 0x4,
            INFO = 0x8,
            WARN = 0x10,
            ERROR = 0x20,
            ALL = 0x00,
        }

        private ApplicationLogger()
        {
        }

        private static ApplicationLogger logger;
        /// <summary>
        /// Created on first access; the private constructor leaves this getter as the only place an
        /// instance is made.
        /// </summary>
        internal static ApplicationLogger Instance
        {
            get
            {
                if (logger == null)
                {
                    logger = new ApplicationLogger();
                }
                return logger;
            }
        }

        /// <summary>
        /// When true, WriteToFile adds entries to _logFileData instead of opening the file, and
        /// nothing reaches disk until FlushToDisk is called.
        /// </summary>
        public static bool InMemoryOnly { get; set; }

        /// <summary>
        /// When null or empty, GetLogFilePath returns null, so direct writes are dropped and
        /// FlushToDisk writes nothing.
        /// </summary>
        public static string LogFolder { get; set; }

        /// <summary>
        /// Static so that WriteToFile and the static FlushToDisk serialize on the same object,
        /// guarding both the shared builder and the buffered list.
        /// </summary>
        private static object _lockObject = new object();
        private StringBuilder _formattedStringBuilder = new StringBuilder();
        /// <summary>
        /// Holds formatted lines in write order; an exception's stack trace is stored as its own
        /// element right after its line.
        /// </summary>
        private static IList<string> _logFileData = new List<string>();

        #region Debug

        /// <summary>
        /// Each public overload only passes its fixed level on; that level is what WriteMessage or
        /// WriteException compares against Level.
        /// </summary>
        public static void LogDebug(string message)
        {
            Instance.WriteMessage(message, LogLevel.DEBUG);
        }

        public static void LogDebug(string message, Exception exception)
        {
            Instance.WriteException(message, exception, LogLevel.DEBUG);
        }

        #endregion

        #region Verbose

        public static void LogVerbose(string message)
        {
            Instance.WriteMessage(message, LogLevel.VERBOSE);
        }

        #endregion
        #region Trace

        public static void LogTrace(string message)
        {
            Instance.WriteMessage(message, LogLevel.TRACE);
        }

        #endregion
        #region Info

        public static void LogInfo(string message)
        {
            Instance.WriteMessage(message, LogLevel.INFO);
        }

        public static void LogInfo(string message, Exception exception)
        {
            Instance.WriteException(message, exception, LogLevel.INFO);
        }

        #endregion
        #region Warning

        public static void LogWarning(string message)
        {
            Instance.WriteMessage(message, LogLevel.WARN);
        }

        public static void LogWarning(string message, Exception exception)
        {
            Instance.WriteException(message, exception, LogLevel.WARN);
        }

        #endregion
        #region Error

        public static void LogError(string message)
        {
            Instance.WriteMessage(message, LogLevel.ERROR);
        }

        public static void LogError(string message, Exception exception)
        {
            Instance.WriteException(message, exception, LogLevel.ERROR);
        }

        #endregion

        /// <summary>
        /// Returns null when no folder is set; otherwise it creates the folder if needed, so
        /// callers can open the file directly.
        /// </summary>
        private string GetLogFilePath()
        {
            if (string.IsNullOrEmpty(LogFolder))
            {
                return null;
            }

            // Create if doesn't exist
            if (!Directory.Exists(LogFolder))
            {
                Directory.CreateDirectory(LogFolder);
            }

            // Create file name for today.
            string fileName = LogPrefix + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
            // The name joins LogPrefix, the current local date as yyyy-MM-dd and ".txt" with no
            // separator, giving one file per day, chosen when each entry is written.
            return Path.Combine(LogFolder, fileName);
        }

        /// <summary>
        /// Method to write a message to the log file
        /// </summary>
        /// <param name="message">String message to write</param>
        /// <param name="level">LogLevel of the message</param>
        private void WriteMessage(string message, LogLevel level)
        {
            // Null or empty messages are skipped, as is everything while Level is Off.
            if (string.IsNullOrEmpty(message) || Level == LogLevel.Off)
            {
                return;
            }

            // Example: with Level at INFO (8), LogDebug (4) fails 4 >= 8 and is dropped, while
            // LogWarning (16) passes.
            if (level >= Level)
            {
                WriteToFile(message, null, level);
            }
        }

        /// <summary>
        /// Method to write an exception to the Log file
        /// </summary>
        /// <param name="message">String containing the message to record</param>
        /// <param name="exception">Exception object to write</param>
        /// <param name="level">LogLevel of the message</param>
        private void WriteException(string message, Exception exception, LogLevel level)
        {
            // A null exception writes nothing even if a message is given; a null message is
            // allowed and concatenates as empty.
            if (exception == null || Level == LogLevel.Off)
            {
                return;
            }

            if (level >= Level)
            {
                // Combined the input message and exception message
                string msg = message;

                if (!string.IsNullOrEmpty(exception.Message))
                {
                    msg = msg + " - " + exception.Message;
                }

                // Check for an inner exception and if found combine it's message
                if (exception.InnerException != null && !string.IsNullOrEmpty(exception.InnerException.Message))
                {
                    // Example: message "Save failed", exception "Disk full" and inner exception
                    // "Access denied" give "Save failed - Disk full (Access denied).". Only one
                    // level of inner exception is included.
                    msg += String.Format(" ({0}).", exception.InnerException.Message);
                }

                // logger is already set here because this method is only reached through Instance.
                logger.WriteToFile(msg, exception.StackTrace, level);
            }
        }


        /// <summary>
        /// Perform the writing to Log File. May write to in memory log data until flush method is called.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="trace"></param>
        /// <param name="level"></param>
        private void WriteToFile(string message, string trace, LogLevel level)
        {
            try
            {
                lock (_lockObject)
                {
                    // Resetting length and capacity keeps the previous entry's text out of this
                    // one; the shared builder is only safe to reuse under the lock.
                    _formattedStringBuilder.Length = 0;
                    _formattedStringBuilder.Capacity = 0;
                    // Produces lines like "14:03:07.125 [  9] [ WARN]: text": the thread id is
                    // right-aligned in three characters and the level name in five, with longer
                    // names such as VERBOSE neither padded nor cut.
                    _formattedStringBuilder.AppendFormat(
                        "{0} [{1,3}] [{2,5}]: {3}",
                        DateTime.Now.ToString("HH:mm:ss.fff"),
                        Thread.CurrentThread.ManagedThreadId,
                        level,
                        message);

                    string logString = _formattedStringBuilder.ToString();

                    if (InMemoryOnly)
                    {
                        _logFileData.Add(logString);
                        if (trace != null)
                        {
                            _logFileData.Add(trace);
                        }
                    }
                    else
                    {
                        string locationToDump = Instance.GetLogFilePath();
                        if (string.IsNullOrEmpty(locationToDump))
                        {
                            return;
                        }

                        // The file is opened, appended to and closed for every entry, and Append
                        // creates it when missing; disposing the writer flushes both lines.
                        using (System.IO.FileStream fs = new System.IO.FileStream(locationToDump, FileMode.Append, FileAccess.Write))
                        {
                            using (System.IO.StreamWriter w = new System.IO.StreamWriter(fs))
                            {
                                w.WriteLine(logString);
                                if (trace != null)
                                {
                                    w.WriteLine(trace);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // We can play the "I don't care" game since this "should" be the last step after everything else has failed.
            }
        }


        /// <summary>
        /// Flush our memory log data to disk. Used in "InMemory" mode.
        /// </summary>
        public static void FlushToDisk()
        {
            try
            {
                lock (_lockObject)
                {
                    // The target is the file for the day of the flush, so entries buffered on an
                    // earlier day land in the current day's file.
                    string locationToDump = Instance.GetLogFilePath();
                    // Returning here skips Clear, so the buffer is kept until a folder is set.
                    if (string.IsNullOrEmpty(locationToDump))
                    {
                        return;
                    }

                    using (System.IO.FileStream fs = new System.IO.FileStream(locationToDump, FileMode.Append, FileAccess.Write))
                    {
                        using (System.IO.StreamWriter w = new System.IO.StreamWriter(fs))
                        {
                            // Write in our memory data
                            foreach (string s in _logFileData)
                            {
                                w.WriteLine(s);
                            }
                            w.Flush();
                        }
                    }
                    // Clearing only after every line is written means that if writing throws, the
                    // entries stay buffered and the exception is swallowed below.
                    _logFileData.Clear();
                }
            }
            catch (Exception)
            {

            }
        }

    }
}

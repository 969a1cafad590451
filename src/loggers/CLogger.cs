using PSTCompress.ToolDetails;
using System;
using System.IO;

namespace PSTCompress.loggers
{
    /// <summary>
    /// Shared logger; each entry is appended, time-stamped, to Log.txt in a folder named after the
    /// tool under the user's local application data.
    /// </summary>
    public class CLogger
    {
        private static readonly CLogger _instance = new CLogger();
        private static readonly object _sync = new object();
        private readonly string _logFilePath;

        private CLogger()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CToolDetails.ToolName);
            _logFilePath = Path.Combine(folder, "Log.txt");
        }

        public static CLogger GetObject()
        {
            return _instance;
        }

        public void WriteLog(string message)
        {
            Append(message);
        }

        /// <summary>
        /// Line and method tell where in the caller the entry was written.
        /// </summary>
        public void WriteLog(string message, int line, string method)
        {
            Append($"{method} (line {line}): {message}");
        }

        /// <summary>
        /// A log that can't be written is let go, so logging never breaks the caller.
        /// </summary>
        private void Append(string text)
        {
            try
            {
                lock (_sync)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_logFilePath));
                    File.AppendAllText(_logFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
                }
            }
            catch
            {
            }
        }
    }
}

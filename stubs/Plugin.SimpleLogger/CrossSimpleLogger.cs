// Stand-in for Plugin.SimpleLogger: a log file in the app data folder.
using System;
using System.Globalization;
using System.IO;

namespace Plugin.SimpleLogger
{
    public static class CrossSimpleLogger
    {
        public static ISimpleLogger Current { get; } = new SimpleLogger();
    }

    public interface ISimpleLogger
    {
        void Debug(string message);
        void Info(string message);
        void Warning(string message);

        /// <summary>
        /// The whole log file's text ("" when nothing was logged yet).
        /// </summary>
        string GetAllLogContent();
    }

    /// <summary>
    /// Appends one line per message, "yyyy-MM-dd HH:mm:ss.fff LEVEL message", to simplelogger.log
    /// in the app data folder (OBRIMEX_DATA_DIR, else obrimex-data under the temp folder).
    /// </summary>
    internal sealed class SimpleLogger : ISimpleLogger
    {
        private readonly object _sync = new object();

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Warning(string message) => Write("WARNING", message);

        public string GetAllLogContent()
        {
            lock (_sync)
            {
                string path = LogPath();
                return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            }
        }

        private void Write(string level, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + " " + message + Environment.NewLine;
            lock (_sync)
            {
                File.AppendAllText(LogPath(), line);
            }
        }

        private static string LogPath()
        {
            string folder = Environment.GetEnvironmentVariable("OBRIMEX_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "obrimex-data");
            }

            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "simplelogger.log");
        }
    }
}

// Stand-in for App Center's reporting: events and errors become lines of appcenter.log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Appends "yyyy-MM-dd HH:mm:ss.fff KIND text key=value; ..." lines to appcenter.log in the app
    /// data folder (OBRIMEX_DATA_DIR, else obrimex-data under the temp folder).
    /// </summary>
    internal static class AppCenterLog
    {
        private static readonly object Sync = new object();

        public static void Append(string kind, string text, IDictionary<string, string> properties)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + kind + " " + text;
            if (properties != null && properties.Count > 0)
            {
                line += " " + string.Join("; ", properties.Select(p => p.Key + "=" + p.Value));
            }

            line = line.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine;
            lock (Sync)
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
            return Path.Combine(folder, "appcenter.log");
        }
    }
}

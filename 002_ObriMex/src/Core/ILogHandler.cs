using System.Collections.Generic;

namespace ObriMex.Core
{
    /// <summary>
    /// Receives every entry at or above MinimumLogLevel.
    /// </summary>
    public interface ILogHandler
    {
        LogLevel MinimumLogLevel { get; set; }

        void Log(LogDataModel logData, Dictionary<string, string> metatags);
    }
}

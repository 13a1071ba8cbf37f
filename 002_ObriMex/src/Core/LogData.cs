using System;
using System.Diagnostics.CodeAnalysis;

namespace ObriMex.Core
{
    /// <summary>
    /// Basic data record presented to message handlers
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LogData
    {
        /// <summary>
        /// In-memory shape; the stored record is LogDataModel, which holds the exception as its
        /// message text.
        /// </summary>
        public LogLevel LogLevel { get; set; }
        public string Tags { get; set; }
        public string LogText { get; set; }
        public long Delta { get; set; }
        public Exception Ex { get; set; }
    }
}

/*
 * SQLite table row for one log entry, written by Log.DoLog and read back by Log.GetLocalLogs,
 * keyed by the Guid Id.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using Newtonsoft.Json.Converters;

namespace ObriMex.Core
{
    [Table("LogDataModel")]
    public class LogDataModel
    {
        [PrimaryKey]
        [NotNull]
        public Guid Id { get; set; }
        public DateTime Time { get; set; }
        public LogLevel LogLevel { get; set; }
        public string Tags { get; set; }
        public string LogText { get; set; }
        public long Delta { get; set; }
        /// <summary>
        /// Holds only the exception message, not the exception object.
        /// </summary>
        public string Ex { get; set; }
        public int ThreadID { get; set; }
    }
}

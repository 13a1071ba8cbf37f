/*
 * Static logging hub. Each call builds a LogDataModel stamped with a GUID, UTC time, milliseconds
 * since static construction and the caller's thread id. The entry is stored through a repository
 * from SqliteRepositoryFactory and then handed to each registered handler whose minimum level
 * allows it. A small queue keeps recent non-Error entries so that the next Error entry carries
 * their text. After each write, a background task deletes stored entries whose date lies 30 or
 * more days back. The handler list, history queue and metatags are changed under one lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObriMex.Database;

namespace ObriMex.Core
{
    /// <summary>
    /// Central logging routine
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// StoreForLater trims the queue to this count after each enqueue, e.g. with 5 the sixth
        /// queued entry drops the oldest.
        /// </summary>
        public static int NumberOfLogsToKeepForError { get; set; } = 5;

        public static int LogHistoryCount()
        {
            return CycleOfLogsForError.Count;
        }

        /// <summary>
        /// Joins the queued entries as "level text" lines under the lock, and returns "" when the
        /// queue is empty.
        /// </summary>
        public static string LogHistory
        {
            get
            {
                lock (LockOb)
                {
                    if (CycleOfLogsForError != null && CycleOfLogsForError.Any())
                    {
                        var sb = new StringBuilder();
                        foreach (var s in CycleOfLogsForError)
                        {
                            sb.AppendLine($"{s.LogLevel} {s.LogText}");
                        }
                        return sb.ToString();
                    }

                    return "";
                }
            }
        }

        public static IEnumerable<ILogHandler> Handlers
        {
            get
            {
                return logHandlers;
            }
        }

        /// <summary>
        /// Holds recent entries of every level except Error; an Error entry drains it into its own
        /// text.
        /// </summary>
        private static readonly Queue<LogDataModel> CycleOfLogsForError = new Queue<LogDataModel>();

        private static readonly object LockOb = new object();
        /// <summary>
        /// Milliseconds taken from DateTime.Now at static construction; each entry's Delta is
        /// measured from here.
        /// </summary>
        private static long startTicks;
        private static IExceptionFormatter formatter = new DefaultExceptionFormatter();
        private static Dictionary<string, string> MetaTags = new Dictionary<string, string>();
        private static readonly List<ILogHandler> logHandlers = new List<ILogHandler>();
        public static bool Enabled { get; set; } = true;
        /// <summary>
        /// The repository is created on the first DoLog or GetLocalLogs call, not when the class
        /// loads.
        /// </summary>
        private static readonly Lazy<IRepository<LogDataModel>> _logDataRepository = new Lazy<IRepository<LogDataModel>>(() => new SqliteRepositoryFactory().Create<LogDataModel>());

        static Log()
        {
            startTicks = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Sets the log level to turn logging on at or above this level
        /// </summary>
        /// <typeparam name="T">The handler type to set the log level for</typeparam>
        /// <param name="newLevel">The minimum level to log</param> 
        public static void SetLogLevelForHandlersOfType<T>(LogLevel newLevel) where T : ILogHandler
        {
            lock (LockOb)
            {
                // OfType matches by runtime type, so subclasses of T change too, e.g. passing
                // LogLevel.Debug for AppCenterErrorLogHandler lets Debug entries reach it.
                logHandlers.OfType<T>().Cast<ILogHandler>().ToList().ForEach(i => i.MinimumLogLevel = newLevel);
            }
        }

        public static void AddMetatag(string name, string value)
        {
            lock (LockOb)
            {
                MetaTags[name] = value;
            }
        }

        public static void RemoveMetatag(string name)
        {
            lock (LockOb)
            {
                MetaTags.Remove(name);
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers see later AddMetatag and
        /// RemoveMetatag changes.
        /// </summary>
        public static Dictionary<string, string> GetMetaTags()
        {
            return MetaTags;
        }

        public static void ClearHistory()
        {
            lock (LockOb)
            {
                CycleOfLogsForError.Clear();
            }
        }


        /// <summary>
        /// Does standard exception formatting
        /// </summary>
        /// <returns>The exception.</returns>
        /// <param name="exception">Exception.</param>
        private static string DescribeException(Exception exception)
        {
            // A null exception is described as empty text and never reaches the formatter.
            if (exception == null)
            {
                return "";
            }

            return formatter.Format(exception);
        }

        public static void Debug(string logText, Exception exception = null)
        {
            DoLog(LogLevel.Debug, "", logText, exception);
        }

        public static void Debug(string tags, string logText, Exception exception = null)
        {
            DoLog(LogLevel.Debug, tags, logText, exception);
        }

        public static void Info(string logText, Exception exception = null)
        {
            DoLog(LogLevel.Info, "", logText, exception);
        }

        public static void Info(string tags, string logText, Exception exception = null)
        {
            DoLog(LogLevel.Info, tags, logText, exception);
        }

        public static void Warning(string logText, Exception exception = null)
        {
            DoLog(LogLevel.Warn, "", logText, exception);
        }

        public static void Warning(string tags, string logText, Exception exception = null)
        {
            DoLog(LogLevel.Warn, tags, logText, exception);
        }

        public static void Error(string logText, Exception exception = null)
        {
            DoLog(LogLevel.Error, "", logText, exception);
        }

        public static void Error(string tags, string logText, Exception exception = null)
        {
            DoLog(LogLevel.Error, tags, logText, exception);
        }

        public static void Fatal(string logText, Exception exception = null)
        {
            DoLog(LogLevel.Fatal, "", logText, exception);
        }

        public static void Fatal(string tags, string logText, Exception exception = null)
        {
            DoLog(LogLevel.Fatal, tags, logText, exception);
        }

        /// <summary>
        /// Every public level method funnels here; with Enabled false nothing is stored, queued or
        /// handed to handlers.
        /// </summary>
        private static void DoLog(LogLevel level, string tags, string logText, Exception exception)
        {
            if (!Enabled)
            {
                return;
            }

            var threadId = Thread.CurrentThread.ManagedThreadId;
            lock (LockOb)
            {
                // Example: static construction at 1,000 ms and a call at 4,250 ms gives a Delta of
                // 3250.
                var elapsed = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - startTicks);
                // Only the exception message is kept in Ex; DescribeException and the stack trace
                // are not used here.
                var data = new LogDataModel()
                {
                    Id = Guid.NewGuid(),
                    Time = DateTime.UtcNow,
                    LogLevel = level,
                    Tags = tags,
                    LogText = logText,
                    Delta = elapsed,
                    Ex = exception?.Message,
                    ThreadID = threadId
                };

                // InsertData is called before GetFlattenedDebugHistory changes LogText.
                _logDataRepository.Value.InsertData(data);
                // Cleanup starts on a thread-pool task for every logged entry and is not awaited,
                // so DoLog returns without waiting for it.
                Task.Run(() =>
                { 
                    var expiredLogs = _logDataRepository.Value.GetDataListAsync().Result.Where(t => t.Time.Date <= DateTime.UtcNow.AddDays(-30));
                    if(expiredLogs != null && expiredLogs.Any())
                    {
                        foreach(var i in expiredLogs)
                        {
                            _logDataRepository.Value.DeleteData(i);
                        }
                    }
                    

                });
                // Only Error drains the history; Fatal and lower levels are queued like any other
                // entry.
                if (level == LogLevel.Error)
                {
                    GetFlattenedDebugHistory(data);
                }
                else
                {
                    StoreForLater(data);
                }
               
                // Handlers run while the lock is held and receive the live MetaTags dictionary.
                foreach (var handler in
                    from r in logHandlers
                    where r.MinimumLogLevel <= level
                    select r)
                {
                    handler.Log(data, MetaTags);
                }
            }
        }

        /// <summary>
        /// Lists the stored entries as "dd:MM:yyyy HH:mm:ss.fff [delta : thread] - level text"
        /// lines, with the thread id padded to four digits, e.g. 7 becomes 0007. No stored entries
        /// gives an empty string.
        /// </summary>
        public static async Task<string> GetLocalLogs()
        {
            var logs = await _logDataRepository.Value.GetDataListAsync();
            if (logs != null && logs.Any())
            {
                var data = new StringBuilder();
                logs.Reverse();
                foreach (var log in logs)
                {
                    data.AppendLine($"{log.Time.ToString("dd:MM:yyyy HH:mm:ss.fff")} [{log.Delta} : {log.ThreadID.ToString().PadLeft(4,'0')}] - {log.LogLevel} {log.LogText}");
                }
                return data.ToString();
            }
            return string.Empty;
        }


        /// <summary>
        /// Keeps the data for sending with next message
        /// </summary>
        /// <param name="data">Data.</param>
        private static void StoreForLater(LogDataModel data)
        {
            CycleOfLogsForError.Enqueue(data);
            // Trimming from the front keeps the newest entries; with a limit of 0 the queue is
            // emptied right after each enqueue.
            while (CycleOfLogsForError.Count > NumberOfLogsToKeepForError)
            {
                CycleOfLogsForError.Dequeue();
            }
        }

        /// <summary>
        /// Example: with "A" and "B" queued, an Error text "Boom" becomes "Boom", a newline, "Log
        /// history:", then "A" and "B" on separate lines, and the queue ends empty.
        /// </summary>
        private static void GetFlattenedDebugHistory(LogDataModel data)
        {
            var sb = new StringBuilder("Log history:" + Environment.NewLine);
            while (CycleOfLogsForError.Count > 0)
            {
                var d = CycleOfLogsForError.Dequeue();
                sb.AppendLine(d.LogText);
            }
            data.LogText = data.LogText + Environment.NewLine + sb?.ToString();
            CycleOfLogsForError.Clear();
        }

        /// <summary>
        /// Adds any of the handlers implemented in ILogHandler
        /// </summary>
        /// <param name="handler">The handler added</param>
        public static void AddHandler(ILogHandler handler)
        {
            lock (LockOb)
            {
                logHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Removes any of the handlers implemented in ILogHandler
        /// </summary>
        /// <param name="handler">The handler to remove</param>
        public static void RemoveHandler(ILogHandler handler)
        {
            lock (LockOb)
            {
                logHandlers.Remove(handler);
            }
        }

        public static string DescribeMetaTags(Dictionary<string, string> metatags)
        {
            // Example: {a=1, b=2} gives "[a = 1], [b = 2]"; an empty dictionary gives "".
            return string.Join(", ", metatags.Select(k => "[" + k.Key + " = " + k.Value + "]"));
        }
    }
}

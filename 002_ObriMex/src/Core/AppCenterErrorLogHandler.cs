/*
 * Log handler that turns a LogDataModel into an App Center Analytics event. Tags written as
 * "key:value" pairs become event properties. The first line of the log text and the exception
 * message become "LogMessage". The log level chooses one of three AnalyticsEvents names. Any
 * exception raised while building or sending the event is caught and discarded.
 */
using System;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using System.Linq;
using ObriMex.Services;

namespace ObriMex.Core
{
    /// <summary>
    /// App center error log handler - tracks specifically error event method
    /// </summary>
    public class AppCenterErrorLogHandler : ILogHandler
    {
        public LogLevel MinimumLogLevel { get; set; }

        public AppCenterErrorLogHandler()
        {
            // Log.DoLog calls a handler only when its MinimumLogLevel is at or below the entry's
            // level, so by default only Error and Fatal reach here.
            MinimumLogLevel = LogLevel.Error;
        }

        public void Log(LogDataModel logData, Dictionary<string, string> metatags)
        {
            try
            {
                var trackEvents = new Dictionary<string, string>();
                try
                {
                    if (logData != null && !string.IsNullOrWhiteSpace(logData.Tags))
                    {
                        var tags = logData.Tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(value => value.Split(':'));

                        if (tags.Any())
                        {
                            // Two or more comma-separated segments become key/value properties,
                            // e.g. "a:1,b:2" gives {a=1, b=2}; a single segment is kept whole
                            // under "Tags".
                            if (tags.Count() > 1)
                            {
                                trackEvents = tags.ToDictionary(p => p[0], p => p[1]);
                            }
                            else
                            {
                                trackEvents["Tags"] = logData.Tags;
                            }
                        }
                    }
                }
                catch
                {
                    // A segment without a colon, or a repeated key, makes ToDictionary throw; the
                    // whole tag string is then sent under "Tags" instead.
                    trackEvents["Tags"] = logData.Tags;
                }

                // Only the first non-empty line of LogText is sent. With null LogText the property
                // is just ":" followed by the exception message.
                var logMesage = logData?.LogText?.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)?.FirstOrDefault();
                trackEvents["LogMessage"] = logMesage + ":" + logData?.Ex;

                // Info and Warn share one event name, as do Error and Fatal; any other level sends
                // nothing.
                switch (logData.LogLevel)
                {
                    case LogLevel.Debug:
                        Analytics.TrackEvent(AnalyticsEvents.Debug.ToString(), trackEvents);
                        break;
                    case LogLevel.Info:
                    case LogLevel.Warn:
                        Analytics.TrackEvent(AnalyticsEvents.Info.ToString(), trackEvents);
                        break;
                    case LogLevel.Error:
                    case LogLevel.Fatal:
                        Analytics.TrackEvent(AnalyticsEvents.Error.ToString(), trackEvents);
                        break;
                    default:
                        break;
                }
            }
            catch
            {

            }
        }

    }
}

/*
 * Log handler that writes entries to the device log through CrossSimpleLogger. It builds one line
 * from the first line of the log text followed by the tags, and serialises "key:value" tag pairs
 * to JSON. That line goes to the matching Debug, Info or Warning call, while Error and Fatal pass
 * through the switch without a call. Any exception raised inside is caught and discarded.
 */
using System;
using Plugin.SimpleLogger;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ObriMex.Core
{
    /// <summary>
    /// Simple logger error log handler - tracks specifically error event method
    /// </summary>
    public class CrossSimpleErrorLogHandler : ILogHandler
    {
        public LogLevel MinimumLogLevel { get; set; }

        public CrossSimpleErrorLogHandler()
        {
            // Log.DoLog compares MinimumLogLevel against each entry's level, so Info and above
            // reach this handler by default.
            MinimumLogLevel = LogLevel.Info;
        }

        public void Log(LogDataModel logData, Dictionary<string, string> metatags)
        {
            try
            {
                var jsonString = string.Empty;
                var trackEvents = new Dictionary<string, string>();
                try
                {
                    if (logData != null && !string.IsNullOrWhiteSpace(logData.Tags))
                    {
                        var tags = logData.Tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(value => value.Split(':'));

                        if (tags.Any())
                        {
                            // Two or more segments are serialised as a JSON object, e.g. "a:1,b:2"
                            // gives {"a":"1","b":"2"}; a single segment is appended as raw text.
                            if (tags.Count() > 1)
                            {
                                trackEvents = tags.ToDictionary(p => p[0], p => p[1]);

                                if (trackEvents.Any())
                                {
                                    jsonString = JsonConvert.SerializeObject(trackEvents);
                                }
                            }
                            else
                            {
                                jsonString = logData.Tags;
                            }
                        }
                    }
                }
                catch
                {
                    // A segment without a colon, or a repeated key, makes ToDictionary throw, and
                    // the raw tag string is used instead.
                    jsonString = logData.Tags;
                }

                // Example: LogText "Saved\nmore" with tags "a:1,b:2" gives "Saved
                // {"a":"1","b":"2"}"; with no tags the line ends in a single space.
                var deviceLogCreator = logData.LogText.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() + " " + jsonString;

                switch (logData.LogLevel)
                {
                    case LogLevel.Debug:
                        CrossSimpleLogger.Current.Debug(deviceLogCreator);
                        break;
                    case LogLevel.Info:
                        CrossSimpleLogger.Current.Info(deviceLogCreator);
                        break;
                    case LogLevel.Warn:
                        CrossSimpleLogger.Current.Warning(deviceLogCreator);
                        break;
                    // No logger call is made for Error or Fatal, so these levels leave no device
                    // log line from this handler.
                    case LogLevel.Error:
                        break;
                    case LogLevel.Fatal:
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

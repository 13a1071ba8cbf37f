using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ObriMex.Core
{
    /// <summary>
    /// Writes a log to the Xamarin output provided the log level is ok
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class ConsoleLogHandler : ILogHandler
    {
        /// <summary>
        /// Set once by a constructor; a null formatter passed in makes Log throw.
        /// </summary>
        private ILogFormatter Formatter { get; set; }
        /// <summary>
        /// Left at the enum default, so the handler takes every level its default permits unless
        /// set.
        /// </summary>
        public LogLevel MinimumLogLevel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObriMex.Core.ConsoleLogHandler"/> class with the default formatter.
        /// </summary>
        public ConsoleLogHandler()
        {
            this.Formatter = new SimpleLogFormatter();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObriMex.Core.ConsoleLogHandler"/> class with the specified formatter.
        /// </summary>
        /// <param name="formatter">Formatter.</param>
        public ConsoleLogHandler(ILogFormatter formatter)
        {
            this.Formatter = formatter;
        }

        public void Log(LogDataModel data, Dictionary<string, string> metatags)
        {
            // Metatags go to the formatter; the shipped formatters ignore them.
            Console.WriteLine(this.Formatter.Format(data, metatags));
        }
    }
}

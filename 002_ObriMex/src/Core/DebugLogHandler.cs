using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ObriMex.Core
{
    /// <summary>
    /// Accepts a formatter but Log writes nothing, so adding this handler has no output.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DebugLogHandler : ILogHandler
    {
        private ILogFormatter Formatter { get; set; }
        /// <summary>
        /// Not set by either constructor, so it stays at the enum default.
        /// </summary>
        public LogLevel MinimumLogLevel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObriMex.Core.DebugLogHandler"/> class with the default formatter.
        /// </summary>
        public DebugLogHandler()
        {
            this.Formatter = new SimpleLogFormatter();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObriMex.Core.DebugLogHandler"/> class with the specified formatter.
        /// </summary>
        /// <param name="formatter">Formatter.</param>
        public DebugLogHandler(ILogFormatter formatter)
        {
            this.Formatter = formatter;
        }

        public void Log(LogDataModel data, Dictionary<string, string> metatags)
        {
        }
    }
}

using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace ObriMex.Core
{
    /// <summary>
    /// Writes log as "t+nnnms I : log message text"
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class ClassicSEFormatter : ILogFormatter
    {
        public string Format(LogDataModel data, Dictionary<string, string> metatags)
        {
            // Same layout as SimpleLogFormatter, e.g. "t+1200 I : started" for Delta 1200.
            return string.Format("t+{0} {1} : {2}", data.Delta, LogLevels.ShortLevelCode(data.LogLevel), data.LogText);
        }
    }
}

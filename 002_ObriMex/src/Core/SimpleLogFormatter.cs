using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ObriMex.Core
{
    /// <summary>
    /// Writes log as "t+nnnms fff : log message text"
    /// </summary>
    internal class SimpleLogFormatter : ILogFormatter
    {
        public string Format(LogDataModel data, Dictionary<string, string> metatags)
        {
            // Delta is milliseconds since Log loaded; the level comes out as its short code.
            return string.Format("t+{0} {1} : {2}", data.Delta, LogLevels.ShortLevelCode(data.LogLevel), data.LogText);
        }
    }
}

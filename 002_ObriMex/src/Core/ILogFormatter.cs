/*
 * Declares rendering one log entry with its metatag pairs as text.
 */
using System.Collections.Generic;

namespace ObriMex.Core
{
    public interface ILogFormatter
    {
        string Format(LogDataModel data, Dictionary<string, string> metatags);
    }
}

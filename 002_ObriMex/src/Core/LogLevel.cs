namespace ObriMex.Core
{
    /// <summary>
    /// Ordered from least to most severe, so handlers compare levels with &lt;=.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public static class LogLevels
    {
        /// <summary>
        /// One letter per level, e.g. Warn gives "W".
        /// </summary>
        public static string ShortLevelCode(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return "D";
                case LogLevel.Info:
                    return "I";
                case LogLevel.Warn:
                    return "W";
                case LogLevel.Error:
                    return "E";
                default:
                    return "F";
            }
        }
    }
}

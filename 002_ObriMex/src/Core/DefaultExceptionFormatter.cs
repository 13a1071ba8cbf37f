using System;
using System.Diagnostics.CodeAnalysis;

namespace ObriMex.Core
{
    /// <summary>
    /// Default exception formatter - just calls the .ToString
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DefaultExceptionFormatter : IExceptionFormatter
    {
        public string Format(Exception ex)
        {
            // Gives the full type, message and stack trace, which can span many lines.
            return ex.ToString();
        }
    }
}

/*
 * Declares turning an exception into one formatted string.
 */
using System;

namespace ObriMex.Core
{
    public interface IExceptionFormatter
    {
        string Format(Exception ex);
    }
}

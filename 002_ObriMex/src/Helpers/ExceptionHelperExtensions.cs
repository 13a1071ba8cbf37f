/*
 * Classifies exceptions for callers: one test flags cancellations and socket failures as
 * connection problems, and the other marks null and cancellation exceptions as not worth logging.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ObriMex.Helpers
{
    public static class ExceptionHelperExtensions
    {
        public static bool IsConnectionException(this Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            // A null exception counts as no connection problem here, while ShouldIgnoreForLogging
            // treats null as ignorable. The message check matches "Socket closed" anywhere in the
            // text, ignoring case.
            if (exception is TaskCanceledException
                || exception is OperationCanceledException
                || exception is SocketException
                || exception?.Message?.IndexOf("Socket closed", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                return true;
            }

            return false;
        }

        public static bool ShouldIgnoreForLogging(this Exception exception)
        {
            return (
                exception == null
                || exception is TaskCanceledException
                || exception is OperationCanceledException
            );

        }
    }
}

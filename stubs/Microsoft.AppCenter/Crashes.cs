// Stand-in for Microsoft.AppCenter.Crashes: records each reported error in appcenter.log.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            // Only the type and message are kept; App Center itself also reports the stack trace.
            AppCenterLog.Append("ERROR", exception == null ? "(no exception)" : exception.GetType().FullName + ": " + exception.Message, properties);
        }
    }
}

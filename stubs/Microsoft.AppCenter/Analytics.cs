// Stand-in for Microsoft.AppCenter.Analytics: records each event in appcenter.log.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenterLog.Append("EVENT", name, properties);
        }
    }
}

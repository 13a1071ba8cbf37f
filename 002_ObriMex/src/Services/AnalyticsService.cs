/*
 * Sends named app events and caught exceptions to App Center, adding the full app version to every
 * payload and logging each event first; TrackError reports an exception both as an Error event and
 * as a handled crash.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using ObriMex.Core;

namespace ObriMex.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        public AnalyticsService(IAppVersionService appVersionProvider)
        {
            _appVersionProvider = appVersionProvider;
        }

        public IAppVersionService _appVersionProvider { get; }

        public void TrackEvent(AnalyticsEvents eventName, IDictionary<string, string> properties = null)
        {
            // Any failure, including one in logging or serialisation, is caught and discarded, so
            // tracking never throws to the caller.
            try
            {
                // A caller-supplied dictionary is modified in place by the keys added below.
                if (properties == null)
                    properties = new Dictionary<string, string>();

                properties["AppVersion"] = _appVersionProvider.GetFullVersion();
                Log.Info($"{eventName} {JsonConvert.SerializeObject(properties)}");
                Analytics.TrackEvent(eventName.ToString(), properties);
            }
            catch
            {

            }
        }

        public void TrackError(Exception e, IDictionary<string, string> properties = null)
        {
            try
            {
                if (properties == null)
                    properties = new Dictionary<string, string>();

                properties["AppVersion"] = _appVersionProvider.GetFullVersion();
                // The event carries only the message; Crashes.TrackError gets the whole exception
                // with the same dictionary, which by then also holds AppVersion.
                properties["Error"] = e.Message;
                TrackEvent(AnalyticsEvents.Error, properties);
                Crashes.TrackError(e, properties);
            }
            catch { }
        }
    }
}

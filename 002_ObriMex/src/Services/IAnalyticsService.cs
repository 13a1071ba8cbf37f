/*
 * Declares reporting named events and exceptions, each with optional string properties.
 */
using System;
using System.Collections.Generic;

namespace ObriMex.Services
{
    public interface IAnalyticsService
    {
        void TrackEvent(AnalyticsEvents eventName, IDictionary<string, string> properties = null);

        void TrackError(Exception e, IDictionary<string, string> properties = null);
    }
}

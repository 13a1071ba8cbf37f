// Stand-in for Mono.Android: android.location, the phone's position from DeviceHost's settings.
using System;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public long Time { get; set; }

        public bool IsFromMockProvider => false;
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        internal static readonly LocationManager Instance = new LocationManager();

        LocationManager()
        {
        }

        /// <summary>
        /// GPS and network location are on when DeviceHost.LocationEnabled is.
        /// </summary>
        public bool IsProviderEnabled(string provider)
        {
            return (provider == GpsProvider || provider == NetworkProvider) && Android.App.DeviceHost.LocationEnabled;
        }

        /// <summary>
        /// DeviceHost's position, or null when the provider is off.
        /// </summary>
        public Location GetLastKnownLocation(string provider)
        {
            if (!IsProviderEnabled(provider))
            {
                return null;
            }

            return new Location(provider)
            {
                Latitude = Android.App.DeviceHost.Latitude,
                Longitude = Android.App.DeviceHost.Longitude,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
        }
    }
}

// Stand-in for Xamarin.Essentials: Geolocation and Location, the phone's position from its location settings.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Locations;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles,
    }

    /// <summary>
    /// Only position, time and the mock flag are held here; the Xamarin.Essentials Location also
    /// has altitude, accuracy, speed and course.
    /// </summary>
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public bool IsFromMockProvider { get; set; }

        /// <summary>
        /// The great-circle distance (haversine, earth radius 6371 km).
        /// </summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            const double earthRadiusKm = 6371.0;
            var lat1 = ToRadians(locationStart.Latitude);
            var lat2 = ToRadians(locationEnd.Latitude);
            var dLat = lat2 - lat1;
            var dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var kilometers = earthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? kilometers * 0.621371192 : kilometers;
        }

        static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public override string ToString()
        {
            return $"Latitude: {Latitude}, Longitude: {Longitude}";
        }
    }

    /// <summary>
    /// Needs the LocationWhenInUse permission (else PermissionException); gives null while the
    /// phone's location is off.
    /// </summary>
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Read();
        }

        public static Task<Location> GetLocationAsync()
        {
            return Read();
        }

        /// <summary>
        /// Both public calls land here, so GetLocationAsync gives the last known fix instead of
        /// asking for a fresh one as Xamarin.Essentials does; only the GPS provider is read, where
        /// the library looks at every provider.
        /// </summary>
        static async Task<Location> Read()
        {
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
            {
                throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
            }

            var manager = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
            var fix = manager.GetLastKnownLocation(LocationManager.GpsProvider);
            if (fix == null)
            {
                return null;
            }

            return new Location(fix.Latitude, fix.Longitude)
            {
                Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(fix.Time),
                IsFromMockProvider = fix.IsFromMockProvider,
            };
        }
    }
}

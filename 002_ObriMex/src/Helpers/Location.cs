/*
 * Wraps the two Xamarin.Essentials position queries so that callers get null instead of an
 * exception. Any failure, for example a denied permission or location turned off, is logged at
 * info level with its message only. Callers must check for null.
 */
using System;
using System.Threading.Tasks;
using ObriMex.Core;
using Xamarin.Essentials;

namespace ObriMex.Helpers
{
    /// <summary>
    /// The device's position through Xamarin.Essentials; null when location is off or unavailable.
    /// </summary>
    public static class Location
    {
        public static async Task<Xamarin.Essentials.Location> GetCurrentLocation()
        {
            try
            {
                // Uses the library's default request, with no accuracy or timeout given.
                return await Geolocation.GetLocationAsync();
            }
            catch (Exception ex)
            {
                Log.Info($"Location.GetCurrentLocation failed: {ex.Message}");
                return null;
            }
        }

        public static async Task<Xamarin.Essentials.Location> GetLastKnownLocation()
        {
            try
            {
                // Returns the cached fix, which may be old, or null when the device has none.
                return await Geolocation.GetLastKnownLocationAsync();
            }
            catch (Exception ex)
            {
                Log.Info($"Location.GetLastKnownLocation failed: {ex.Message}");
                return null;
            }
        }
    }
}

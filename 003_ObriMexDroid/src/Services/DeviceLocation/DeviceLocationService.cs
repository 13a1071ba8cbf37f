/*
 * Reports whether the GPS location provider is turned on, and opens the system location settings
 * screen so the user can change it.
 */
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Provider;
using AndroidX.Core.App;
using ObriMex.Services.DeviceLocation;


namespace ObriMex.Droid.Services.DeviceLocation
{
    public class DeviceLocationService : IDeviceLocationService
    {
      
        public bool isGpsAvailable()
        {
            bool isGpsEnabled = false;
            if (!((LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService)).IsProviderEnabled(LocationManager.GpsProvider))
            {
                isGpsEnabled = false;
            }
            else 
            {
                isGpsEnabled = true;
            }
            return isGpsEnabled;
        }
        
        public void OpenSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            // The activity is started from the application context rather than from an Activity,
            // which Android allows only with the NewTask flag.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}

// Stand-in for Mono.Android: android.provider.Settings, the settings screens and the device's secure settings.
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// AndroidId is the device's id: made once, kept in the app data folder ("android_id").
            /// Other names give null.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                return name == AndroidId ? Android.App.DeviceHost.AndroidId : null;
            }
        }
    }
}

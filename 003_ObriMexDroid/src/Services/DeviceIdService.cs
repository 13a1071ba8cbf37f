/*
 * Provides the device id, with App.DeviceId as the main value and the "deviceid" key in default
 * shared preferences as a copy for when Xamarin.Forms is not running. While Forms is up, each read
 * also writes the id to preferences if it differs; without Forms, the preferences value is
 * returned. SetOriginalDeviceId supplies the value used when App.DeviceId is blank, and Context
 * must be set to an Android Context for preferences access.
 */
using System;
using Android.Content;
using Android.Preferences;
using ObriMex.Core;
using ObriMex.Services;

namespace ObriMex.Droid.Services
{
    public class DeviceIdService : IDeviceIdService
    {
        private object _context;
        private string _originalDeviceId;

        public object Context { get => _context; set => _context = value; }

        public void SetOriginalDeviceId(string id)
        {
            _originalDeviceId = id;
        }

        public string GetDeviceId()
        {
            // If App.Current is alive, rely entirely on its in-memory cache
            if (Xamarin.Forms.Application.Current?.Properties != null)
            {
                if (string.IsNullOrWhiteSpace(App.DeviceId))
                {
                    // App.DeviceId takes whatever SetOriginalDeviceId stored, which is null if it
                    // was never called.
                    App.DeviceId = _originalDeviceId;
                    SyncToFallback(App.DeviceId); // ensure prefs matches Forms persistent storage
                    return App.DeviceId;
                }

                SyncToFallback(App.DeviceId); // just double-check sync
                return App.DeviceId;
            }

            try
            {
                var prefs = PreferenceManager.GetDefaultSharedPreferences(_context as Android.Content.Context);
                return prefs.GetString("deviceid", string.Empty);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get device id", ex);
            }
            // When preferences can't be read, for example because Context is unset, the error is
            // logged and an empty string is returned.
            return string.Empty;
        }

        private void SyncToFallback(string id)
        {
            try
            {
                var prefs = PreferenceManager.GetDefaultSharedPreferences(_context as Android.Content.Context);
                var currentDroidDeviceId = prefs.GetString("deviceid", string.Empty);
                // Writing only when the stored value differs avoids a commit on every read.
                if (string.IsNullOrEmpty(currentDroidDeviceId) || currentDroidDeviceId != id)
                {
                    var editor = prefs.Edit();
                    editor.PutString("deviceid", id);
                    editor.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save device id to prefs", ex);
            }
        }
    }
}

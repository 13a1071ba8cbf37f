/*
 * Implements the app's secure storage service on top of AndroidSecureStorage, falling back to
 * Plugin.SecureStorage for reads. GetValue tries the new storage first, then the plugin, and
 * copies any value found in the plugin into the new storage so later reads find it there. Writes,
 * deletes and existence checks go to AndroidSecureStorage only.
 */
using Plugin.SecureStorage;
using System;
using ObriMex.Core;
using ObriMex.Services;
using System.Collections.Generic;

namespace ObriMex.Droid.Services
{
    public class AndroidSecureStorageService : ISecureStorageService
    {
        readonly IAnalyticsService _analyticsService;

        readonly AndroidSecureStorage _androidSecureStorage;
        public AndroidSecureStorageService(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
            _androidSecureStorage = new AndroidSecureStorage();
        }
        
        public async System.Threading.Tasks.Task<string> GetValue(string key)
        {
            string returnValue = null;

            // First, try the new AndroidSecureStorage
            try
            {
                returnValue = await _androidSecureStorage.Get(key);
                // Empty strings count as not found, so an empty stored value moves on to the
                // plugin lookup.
                if (!string.IsNullOrEmpty(returnValue))
                {
                    return returnValue;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Failed to read Android secure storage value", ex);
            }

            // If not found, try the old plugin.secure storage
            try
            {
                returnValue = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue(key, null);
                if (!string.IsNullOrEmpty(returnValue))
                {
                    // Key was read from plugin.secure storage, so save it now to AndroidSecureStorage
                    try
                    {
                        // Errors while copying the value are swallowed so that the value just read
                        // is still returned.
                        await _androidSecureStorage.Set(key, returnValue);
                    }
                    catch { }
                    return returnValue;
                }
            }
            catch(Exception ex)
            {
                Log.Error($"{AnalyticsEvents.PluginSecureStorageError} {nameof(GetValue)}", ex);
                _analyticsService?.TrackEvent(AnalyticsEvents.PluginSecureStorageError, new Dictionary<string, string>
                {
                    { "Error", $"{nameof(GetValue)} {ex}"},
                    { "Source", $"{nameof(GetValue)}" }
                });
            }

            // Reached when neither store gave a value; the new storage is read once more before
            // null is returned.
            if (string.IsNullOrEmpty(returnValue))
            {
                try
                {
                    returnValue = await _androidSecureStorage.Get(key);
                }
                catch { }
            }

            return returnValue; // Return null if not found in either storage
        }

        public async System.Threading.Tasks.Task<bool> SetValue(string key, string value)
        {
            try
            {
                // AndroidSecureStorage.Set logs its own failures instead of throwing, so true here
                // means the call completed, not that a file was written.
                await _androidSecureStorage.Set(key, value);
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Error("Failed to set Android secure storage value", ex);
                return false;
            }
        }

        public System.Threading.Tasks.Task<bool> DeleteKey(string key)
        {
            return _androidSecureStorage.DeleteKey(key);
        }

        public bool HasKey(string key)
        {
            // This check is synchronous and looks only at the file in AndroidSecureStorage, not at
            // the plugin store.
            return _androidSecureStorage.HasKey(key);
        }
    }
}

/*
 * Wraps the secure-storage plugin so that callers get a fallback value instead of its exceptions.
 * Each operation is tried, and on failure a SecureStorageFailed analytics event carries the error
 * and source method, and null or false is returned. GetValue, SetValue and DeleteKey run on the
 * thread pool and return tasks, while HasKey runs on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObriMex.Services
{
    public class SecureStorageService : ISecureStorageService
    {
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// A null analytics service is tolerated by the ?. calls. In that case DeleteKey and HasKey
        /// record nothing on failure, since only GetValue and SetValue also write to the log.
        /// </summary>
        public SecureStorageService(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        public Task<string> GetValue(string key)
        {
            return Task.Run(() => {
                try
                {
                    return Plugin.SecureStorage.CrossSecureStorage.Current.GetValue(key);
                }
                catch (Exception ex)
                {
                    Core.Log.Error($"{AnalyticsEvents.SecureStorageFailed} {nameof(SecureStorageService.GetValue)}", ex);
                    _analyticsService?.TrackEvent(AnalyticsEvents.SecureStorageFailed, new Dictionary<string, string> { { "Error", $"{nameof(SecureStorageService.GetValue)} {ex}" }, { "Source", nameof(SecureStorageService.GetValue) } });
                }

                // Reached only after an exception, so the caller gets null and the cause is
                // visible only in the log and analytics.
                return null;
            });
        }

        public Task<bool> SetValue(string key, string value)
        {
            return Task.Run(() => {
                try
                {
                    return Plugin.SecureStorage.CrossSecureStorage.Current.SetValue(key, value);
                }
                catch (Exception ex)
                {
                    Core.Log.Error($"{AnalyticsEvents.SecureStorageFailed} {nameof(SecureStorageService.SetValue)}", ex);
                    _analyticsService?.TrackEvent(AnalyticsEvents.SecureStorageFailed, new Dictionary<string, string> { { "Error", $"{nameof(SecureStorageService.SetValue)} {ex}" }, { "Source", nameof(SecureStorageService.SetValue) } });
                }

                // False stands for an exception here; otherwise the plugin's own result is passed
                // through, so false may also be its refusal.
                return false;
            });
        }

        public Task<bool> DeleteKey(string key)
        {
            return Task.Run(() => {
                try
                {
                    // Unlike GetValue and SetValue, a failure here is not written to the log, only
                    // tracked.
                    return Plugin.SecureStorage.CrossSecureStorage.Current.DeleteKey(key);
                }
                catch (Exception ex)
                {
                    _analyticsService?.TrackEvent(AnalyticsEvents.SecureStorageFailed, new Dictionary<string, string> { { "Error", $"{nameof(SecureStorageService.DeleteKey)} {ex}" }, { "Source", nameof(SecureStorageService.DeleteKey) } });
                    return false;
                }
            });
        }

        public bool HasKey(string key)
        {
            try
            {
                // This call runs on the caller's thread and blocks until the plugin answers.
                return Plugin.SecureStorage.CrossSecureStorage.Current.HasKey(key);
            }
            catch (Exception ex)
            {
                _analyticsService?.TrackEvent(AnalyticsEvents.SecureStorageFailed, new Dictionary<string, string> { { "Error", $"{nameof(SecureStorageService.HasKey)} {ex}" }, { "Source", nameof(SecureStorageService.HasKey) } });
                return false;
            }
        }
    }
}

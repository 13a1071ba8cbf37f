/*
 * Exposes legacy tokens held by the SoftTokenAndroidNative library and removes their stored fields
 * from shared preferences. Setting Context builds the native wrapper; until then, or if
 * construction failed, reads return null or 0. Reads log any exception and return null or 0.
 * Removal runs on a thread-pool task.
 */
using Android.Content;
using ObriMex.Core;
using ObriMex.Services;
using Lorvilin.Softtoken.SoftTokenAndroidNative;
using System;
using System.Threading.Tasks;
using static Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative;

namespace ObriMex.Droid.Services
{
    public class LegacyTokenService : ILegacyTokenService
    {
        private SoftTokenAndroidNative _native;
        private object _context;

        public object Context
        {
            get => _context;
            set
            {
                _context = value;
                try
                {
                    // Each assignment creates a new native instance; if construction throws, the
                    // earlier instance, if any, stays in place.
                    _native = new SoftTokenAndroidNative(Context as Context);
                }
                catch (Exception ex) { Log.Error("Failed to construct SoftTokenAndroidNative", ex); }
            }
        }
        public LegacyTokenService()
        {

        }
        public string GetLegacyToken(int index)
        {
            try
            {
                return _native?.GetLegacyToken(index);
            }
            catch (Exception ex) { Log.Error("GetLagacyToken failed", ex); return null; }
        }

        public int GetLegacyTokenCount()
        {
            try
            {
                return _native?.LegacyTokenCount ?? 0;
            }
            catch (Exception ex) { Log.Error("GetLegacyTokenCount failed", ex); return 0; }
        }

        public string SayHello()
        {
            // Requires a successfully constructed native instance, since this call has neither a
            // null check nor a catch; otherwise it throws.
            return _native.GutenTag();
        }

        public Task RemoveLegacyToken(int index)
        {
            return Task.Run(() =>
            {
                try
                {
                    var editor = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(_context as Context).Edit();
                    // Each token's settings live under keys made of a field name followed by the
                    // index, e.g. index 3 gives "Desc3", "Seed3", "Seed23" and so on; all ten are
                    // removed in one commit.
                    editor.Remove(string.Format("{0}{1}", "Desc", index));
                    editor.Remove(string.Format("{0}{1}", "Seed", index));
                    editor.Remove(string.Format("{0}{1}", "Seed2", index));
                    editor.Remove(string.Format("{0}{1}", "SeedLength", index));
                    editor.Remove(string.Format("{0}{1}", "Hash", index));
                    editor.Remove(string.Format("{0}{1}", "TokenType", index));
                    editor.Remove(string.Format("{0}{1}", "Digits", index));
                    editor.Remove(string.Format("{0}{1}", "Period", index));
                    editor.Remove(string.Format("{0}{1}", "Counter", index));
                    editor.Remove(string.Format("{0}{1}", "EnrolURL", index));
                    // Commit writes synchronously on the task's thread. Failures are logged, and
                    // the returned task still completes normally.
                    editor.Commit();
                }
                catch (Exception ex) { Log.Error("RemoveLegacyToken failed", ex); }
            });
        }
    }
}

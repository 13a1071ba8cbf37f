// Stand-in for Mono.Android: android.preference.PreferenceManager, the app's default preferences file.
using Android.Content;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>
        /// &lt;DataDir&gt;/shared_prefs/&lt;packageName&gt;_preferences.xml.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
        }
    }
}

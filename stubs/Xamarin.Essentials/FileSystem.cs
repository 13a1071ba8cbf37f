// Stand-in for Xamarin.Essentials: FileSystem, the app data folder of the stand-in phone.
using System.IO;
using Android.App;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// OBRIMEX_DATA_DIR, or "obrimex-data" in the system temp folder (DeviceHost.DataDirectory).
        /// </summary>
        public static string AppDataDirectory => DeviceHost.DataDirectory;

        /// <summary>
        /// &lt;DataDir&gt;/cache, as Android's Context.CacheDir.
        /// </summary>
        public static string CacheDirectory
        {
            get
            {
                var path = Path.Combine(DeviceHost.DataDirectory, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}

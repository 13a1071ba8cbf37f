/*
 * Reads the app's version name and version code from the package manager. Each is cached in a
 * field on first request, so later calls return the stored string.
 */
using Android.App;
using ObriMex.Services;

namespace ObriMex.Droid.Services
{
    public class AppVersionService : IAppVersionService
    {
        private string _version;
        private string _build;
        public string GetVersion()
        {
            if (_version == null)
            {
                var packageInfo = Application.Context.PackageManager.GetPackageInfo(
                                                        Application.Context.PackageName, 0);
                _version = packageInfo?.VersionName;
            }
            return _version;
        }

        public string GetBuild()
        {
            if (_build == null)
            {
                var packageInfo = Application.Context.PackageManager.GetPackageInfo(
                                                        Application.Context.PackageName, 0);
                // If the package info is null, _build stays null and the lookup is repeated on the
                // next call; the same holds for _version.
                _build = packageInfo?.VersionCode.ToString();
            }

            return _build;

        }

        public string GetFullVersion()
        {
            // Joins both values, e.g. version "2.1" and build 45 give "2.1 (45)".
            return GetVersion() + " (" + GetBuild() + ")";
        }

    }
}

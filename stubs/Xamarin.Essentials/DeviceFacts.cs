// Stand-in for Xamarin.Essentials: DeviceInfo, AppInfo and DeviceDisplay, read from the stand-in phone.
using Android.OS;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        readonly string _name;

        DevicePlatform(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Only Android is defined here, where Xamarin.Essentials also has iOS, UWP and other
        /// platforms.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString()
        {
            return _name ?? "Unknown";
        }
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string VersionString => Build.VERSION.Release;

        public static string Manufacturer => Build.Manufacturer;

        public static string Model => Build.Model;
    }

    /// <summary>
    /// The version name and code from the app's AndroidManifest.xml.
    /// </summary>
    public static class AppInfo
    {
        public static string VersionString => Info.VersionName;

        public static string BuildString => Info.VersionCode.ToString(System.Globalization.CultureInfo.InvariantCulture);

        static Android.Content.PM.PackageInfo Info
        {
            get
            {
                var context = Android.App.Application.Context;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0);
            }
        }
    }

    /// <summary>
    /// Only width, height and density are held here; the Xamarin.Essentials DisplayInfo also
    /// carries orientation, rotation and refresh rate.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public override string ToString()
        {
            return $"Height: {Height}, Width: {Width}, Density: {Density}";
        }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// The screen in pixels.
        /// </summary>
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var metrics = Android.Content.Res.Resources.System.DisplayMetrics;
                return new DisplayInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
            }
        }
    }
}

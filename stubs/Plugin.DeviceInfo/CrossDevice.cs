// Stand-in for Plugin.DeviceInfo: CrossDevice.Device, the facts of the stand-in phone.
using Android.OS;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Manufacturer { get; }

        string Model { get; }

        string OperatingSystem { get; }

        string OperatingSystemVersion { get; }

        int ScreenHeight { get; }

        int ScreenWidth { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDevice
    {
        public static IDeviceInfo Device { get; } = new PhoneInfo();

        /// <summary>
        /// Android's build facts and the screen in pixels.
        /// </summary>
        sealed class PhoneInfo : IDeviceInfo
        {
            public string Manufacturer => Build.Manufacturer;

            public string Model => Build.Model;

            public string OperatingSystem => "Android";

            public string OperatingSystemVersion => Build.VERSION.Release;

            public int ScreenHeight => Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels;

            public int ScreenWidth => Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;
        }
    }
}

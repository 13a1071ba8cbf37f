/*
 * Gathers facts about the running device for the rest of the app. The constructor reads them once
 * into one multi-line text, and the getter methods ask the device plugin again on every call.
 * Device id lookup is handed to the injected id service.
 */
using System;
using Plugin.DeviceInfo;
using ObriMex.Models.Enums;

namespace ObriMex.Services
{
    public class DeviceInfoService : IDeviceInfoService
    {
        public string DeviceInfo { get; private set; }

        private readonly IDeviceIdService _deviceIdService;

        public DeviceInfoService(IDeviceIdService deviceIdService)
        {
            _deviceIdService = deviceIdService;
            // Built only once, so DeviceInfo is a snapshot that later changes such as screen size
            // will not update. Each fact sits on its own line as "Label: value".
            DeviceInfo = $"Platform: {GetRuntimePlatform()}\nOS: {GetOperatingSystem()}\nOS Version: {GetOperatingSystemVersion()}\nManufacturer: {GetManufacturer()}\nModel: {GetModel()}\nScreen Height: {GetScreenHeight()}\nScreen Width: {GetScreenWidth()}";
        }

        public string GetDeviceId()
        {
            return _deviceIdService.GetDeviceId();
        }

        public string GetManufacturer()
        {
            return CrossDevice.Device.Manufacturer;
        }

        public string GetModel()
        {
            return CrossDevice.Device.Model;
        }

        public string GetOperatingSystem()
        {
            return CrossDevice.Device.OperatingSystem;
        }

        public string GetOperatingSystemVersion()
        {
            return CrossDevice.Device.OperatingSystemVersion;
        }

        public RuntimePlatformEnum GetRuntimePlatform()
        {
            // Any platform string other than the three matched, and any exception raised while
            // reading it, ends in Unknown instead of reaching the caller.
            try
            {
                switch (Xamarin.Forms.Device.RuntimePlatform)
                {
                    case Xamarin.Forms.Device.Android:
                        return RuntimePlatformEnum.Android;

                    case Xamarin.Forms.Device.iOS:
                        return RuntimePlatformEnum.Ios;

                    case Xamarin.Forms.Device.UWP:
                        return RuntimePlatformEnum.Uwp;
                }
            }
            catch
            {
            }

            return RuntimePlatformEnum.Unknown;
        }

        public int GetScreenHeight()
        {
            return CrossDevice.Device.ScreenHeight;
        }

        public int GetScreenWidth()
        {
            return CrossDevice.Device.ScreenWidth;
        }
    }
}

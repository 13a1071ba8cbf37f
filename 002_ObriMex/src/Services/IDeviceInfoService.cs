/*
 * Declares reading device id, manufacturer, model, operating system and version, runtime platform
 * and screen size; DeviceInfo is a separate single string.
 */
using ObriMex.Models.Enums;

namespace ObriMex.Services
{
    public interface IDeviceInfoService
    {
        string DeviceInfo { get; }

        string GetDeviceId();

        string GetManufacturer();

        string GetModel();

        string GetOperatingSystem();

        string GetOperatingSystemVersion();

        RuntimePlatformEnum GetRuntimePlatform();

        int GetScreenHeight();

        int GetScreenWidth();
    }
}

/*
 * Builds the platform label sent with web service calls by joining a fixed name for the device's
 * runtime platform and its OS version with a colon. The label is computed on first read and cached
 * until it is cleared or overwritten.
 */
using ObriMex.Models.Enums;

namespace ObriMex.Services
{
    public class DefaultWebServicesConfig : IWebServicesConfig
    {
        private const string AndroidPlatform = "androidfirebase";
        private const string IosPlatform = "ios";
        private const string WinPlatform = "windowsPhone";

        private readonly IDeviceInfoService _deviceInfoService;

        private string _platformAndVersion { get; set; }
        public string PlatformAndVersion
        {
            get
            {
                // Emptiness, not just null, triggers the lookup, so setting null or an empty
                // string makes the next read query the device again.
                if (string.IsNullOrEmpty(_platformAndVersion))
                {
                    _platformAndVersion = GetPlatform();
                }
                return _platformAndVersion;
            }
            set
            {
                _platformAndVersion = value;
            }
        }
        public int ApiVersion { get; set; } = 9000;

        public DefaultWebServicesConfig(IDeviceInfoService deviceInfoService)
        {
            _deviceInfoService = deviceInfoService;
        }

        /// <summary>
        /// For example, Ios with OS version "16.2" yields "ios:16.2".
        /// </summary>
        private string GetPlatform()
        {
            switch (_deviceInfoService.GetRuntimePlatform())
            {
                case RuntimePlatformEnum.Android:
                    return AndroidPlatform + ":" + _deviceInfoService.GetOperatingSystemVersion();
                case RuntimePlatformEnum.Ios:
                    return IosPlatform + ":" + _deviceInfoService.GetOperatingSystemVersion();
                case RuntimePlatformEnum.Uwp:
                    return WinPlatform + ":" + _deviceInfoService.GetOperatingSystemVersion();
                // Any platform not matched above gets the Android label.
                default:
                    return AndroidPlatform + ":" + _deviceInfoService.GetOperatingSystemVersion();
            }
        }
    }
}

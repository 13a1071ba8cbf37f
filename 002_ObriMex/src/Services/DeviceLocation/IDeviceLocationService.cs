/*
 * Declares checking whether GPS is available and opening the location settings.
 */
namespace ObriMex.Services.DeviceLocation
{
    public interface IDeviceLocationService
    {
        bool isGpsAvailable();

        void OpenSettings();
    }
}

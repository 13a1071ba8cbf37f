/*
 * Declares checking and requesting the notification permission, and reading the Android SDK
 * version; CheckAndRequestPermissions reports its outcome as a bool.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObriMex.Services.Notifications
{
    public interface IPostNotificationPermissionService
    {
        Task<bool> CheckAndRequestPermissions();

        Task<PermissionStatus> CheckPermissions();

        Task<PermissionStatus> RequestPermissions();

        Task<int> GetAndroidSDKVersion();
    }
}

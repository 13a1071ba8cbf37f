using ObriMex.Services;
using ObriMex.Services.Notifications;
using Xamarin.Forms;

namespace ObriMex.Droid.Services
{
    /// <summary>
    /// Asks for the notification permission, which Android 13 and later grant at runtime.
    /// </summary>
    public class PushNotificationPermissionService : IPushNotificationPermissionService
    {
        public void EnsurePermissionIsGranted()
        {
            DependencyService.Get<IPostNotificationPermissionService>()?.CheckAndRequestPermissions();
        }
    }
}

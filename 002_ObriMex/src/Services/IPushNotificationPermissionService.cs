/*
 * Declares making sure the push notification permission is granted.
 */
namespace ObriMex.Services
{
    public interface IPushNotificationPermissionService
    {
        void EnsurePermissionIsGranted();
    }
}

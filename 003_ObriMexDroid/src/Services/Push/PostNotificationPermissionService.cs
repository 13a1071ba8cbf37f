/*
 * Checks and requests the POST_NOTIFICATIONS runtime permission through Xamarin.Essentials. The
 * permission exists only from Android 13 (Tiramisu), so each method branches on the SDK level.
 * Every method catches exceptions and returns a fixed fallback instead.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using ObriMex.Droid;
using ObriMex.Services.Notifications;
using Xamarin.Essentials;

namespace ObriMex.Droid.Services.Push
{
    public class PostNotificationPermissionService : IPostNotificationPermissionService
    {
        public async System.Threading.Tasks.Task<bool> CheckAndRequestPermissions()
        {
            try
            {
                // Below Android 13 no runtime grant is needed, so true is returned without asking;
                // an exception also gives true.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                { 
                    PermissionStatus status = await Permissions.CheckStatusAsync<PostNotificationsPermission>();
                    if (status == PermissionStatus.Granted)
                    {
                        return true;
                    }
                    else
                    {
                        // The user is asked only when the permission is not already granted, and
                        // the result is true only for Granted.
                        return (await Permissions.RequestAsync<PostNotificationsPermission>()) == PermissionStatus.Granted;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        public async System.Threading.Tasks.Task<PermissionStatus> CheckPermissions()
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    return await Permissions.CheckStatusAsync<PostNotificationsPermission>();
                }
                else
                {
                    // Unlike CheckAndRequestPermissions, this reports Denied below Android 13 and
                    // on errors, so Denied here does not by itself mean the user refused.
                    return PermissionStatus.Denied;
                }
            }
            catch (Exception)
            {
                return PermissionStatus.Denied;
            }
        }

        public async System.Threading.Tasks.Task<PermissionStatus> RequestPermissions()
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    return await Permissions.RequestAsync<PostNotificationsPermission>();
                }
                else
                {
                    // Uses the same fallback as CheckPermissions: Denied below Android 13 or when
                    // the request throws.
                    return PermissionStatus.Denied;
                }
            }
            catch (Exception)
            {
                return PermissionStatus.Denied;
            }
        }

        public System.Threading.Tasks.Task<int> GetAndroidSDKVersion()
        {
            int iSDKVersion;
            try
            {
                iSDKVersion = (int)Build.VERSION.SdkInt;
            }
            catch (Exception)
            {
                // If reading the SDK level throws, 32 is returned instead.
                iSDKVersion = 32;
            }

            return System.Threading.Tasks.Task.FromResult(iSDKVersion);
        }
    }

   

    /// <summary>
/// Permission for posting notifications, requested at runtime on Android 13 and later.
/// </summary>
internal class PostNotificationsPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
{
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions
    {
        get
        {
            List<(string androidPermission, bool isRuntime)> list = new List<(string, bool)>();
            // This single entry is marked as a runtime permission, so the Essentials base class
            // handles it as one that must be requested from the user.
            list.Add((Android.Manifest.Permission.PostNotifications, true));
            return list.ToArray();
        }
    }
}
}

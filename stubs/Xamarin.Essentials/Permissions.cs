// Stand-in for Xamarin.Essentials: Permissions, checked against and requested from the stand-in phone.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.OS;
using AndroidX.Core.Content;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The phone's person grants what the app requests: after a request the status is Granted, and
    /// stays so while the process runs.
    /// </summary>
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        /// <summary>
        /// Only check and request are declared here; the Xamarin.Essentials BasePermission also has
        /// EnsureDeclared and ShouldShowRationale.
        /// </summary>
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>
        /// Granted when every Android permission it needs is granted; a request asks for the
        /// runtime ones.
        /// </summary>
        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            /// <summary>
            /// The manifest is not checked here, while Xamarin.Essentials on Android throws
            /// PermissionException when a required permission is not declared in
            /// AndroidManifest.xml.
            /// </summary>
            public override Task<PermissionStatus> CheckStatusAsync()
            {
                var context = Android.App.Application.Context;
                var granted = RequiredPermissions.All(p => ContextCompat.CheckSelfPermission(context, p.androidPermission) == Android.Content.PM.Permission.Granted);
                return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public override async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted)
                {
                    return PermissionStatus.Granted;
                }

                var runtime = RequiredPermissions.Where(p => p.isRuntime).Select(p => p.androidPermission).ToArray();
                if (runtime.Length > 0)
                {
                    await Platform.RequestPermissionsAsync(runtime);
                }

                return await CheckStatusAsync();
            }
        }

        public class Camera : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[] { (Manifest.Permission.Camera, true) };
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                (Manifest.Permission.AccessCoarseLocation, true),
                (Manifest.Permission.AccessFineLocation, true),
            };
        }

        /// <summary>
        /// From Android 10 it also needs background location.
        /// </summary>
        public class LocationAlways : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get
                {
                    var permissions = new LocationWhenInUse().RequiredPermissions.ToList();
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                    {
                        permissions.Add((Manifest.Permission.AccessBackgroundLocation, true));
                    }

                    return permissions.ToArray();
                }
            }
        }
    }
}

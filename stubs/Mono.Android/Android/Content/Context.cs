// Stand-in for Mono.Android: android.content.Context, the app's view of the stand-in phone.
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Java.Util.Concurrent;

namespace Android.Content
{
    /// <summary>
    /// Every context of the app shares one device: its services, package, resources and data folder.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string KeyguardService = "keyguard";
        public const string LocationService = "location";
        public const string PowerService = "power";
        public const string FingerprintService = "fingerprint";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual string PackageName => DeviceHost.Package.Name;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Resources Resources => Resources.ForApp;

        public virtual IExecutor MainExecutor => MainThreadExecutor.Instance;

        /// <summary>
        /// The device's manager for the name (Context.NotificationService, KeyguardService,
        /// LocationService, PowerService, FingerprintService), or null.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return NotificationManager.Instance;
                case KeyguardService:
                    return KeyguardManager.Instance;
                case LocationService:
                    return Android.Locations.LocationManager.Instance;
                case PowerService:
                    return Android.OS.PowerManager.Instance;
                case FingerprintService:
                    return Android.Hardware.Fingerprints.FingerprintManager.Instance;
                default:
                    return null;
            }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        /// <summary>
        /// Outside an activity the intent must carry ActivityFlags.NewTask, as on Android.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            if ((intent.Flags & ActivityFlags.NewTask) == 0)
            {
                throw new Java.Lang.RuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            }

            DeviceHost.StartActivity(intent, null, -1);
        }

        public virtual ComponentName StartService(Intent service)
        {
            return DeviceHost.StartService(service);
        }

        public virtual Permission CheckSelfPermission(string permission)
        {
            return DeviceHost.CheckPermission(permission);
        }

        /// <summary>
        /// Preferences kept in &lt;DataDir&gt;/shared_prefs/&lt;name&gt;.xml in Android's own format.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode is ignored and only Private is defined here. Android throws
            // SecurityException for world-readable or world-writable modes in apps targeting API
            // 24 or later.
            return SharedPreferences.Open(name);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    [Flags]
    public enum FileCreationMode
    {
        Private = 0,
    }

    /// <summary>
    /// Reads the device's secure settings (see Android.Provider.Settings.Secure).
    /// </summary>
    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        ContentResolver()
        {
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        public override string ToString()
        {
            return $"ComponentInfo{{{PackageName}/{ClassName}}}";
        }
    }
}

// Stand-in for Mono.Android: android.app.KeyguardManager, the phone's lock screen.
using Android.Content;

namespace Android.App
{
    public class KeyguardManager : Java.Lang.Object
    {
        internal const string ActionConfirmDeviceCredential = "android.app.action.CONFIRM_DEVICE_CREDENTIAL";
        internal const string ExtraTitle = "android.app.extra.TITLE";
        internal const string ExtraDescription = "android.app.extra.DESCRIPTION";

        internal static readonly KeyguardManager Instance = new KeyguardManager();

        KeyguardManager()
        {
        }

        /// <summary>
        /// A PIN screen lock is set (DeviceHost.ScreenLockEnabled).
        /// </summary>
        public bool IsKeyguardSecure => DeviceHost.ScreenLockEnabled;

        /// <summary>
        /// The screen is locked now (DeviceHost.ScreenLocked).
        /// </summary>
        public bool IsKeyguardLocked => DeviceHost.ScreenLocked;

        /// <summary>
        /// An intent that, started for a result, asks for the device PIN; null when no secure lock is set.
        /// </summary>
        public Intent CreateConfirmDeviceCredentialIntent(string title, string description)
        {
            if (!IsKeyguardSecure)
            {
                return null;
            }

            var intent = new Intent(ActionConfirmDeviceCredential);
            intent.PutExtra(ExtraTitle, title);
            intent.PutExtra(ExtraDescription, description);
            return intent;
        }
    }
}

/*
 * Static checks that the Android code can run before choosing an authentication path: the SDK
 * level needed for BiometricPrompt, fingerprint hardware and enrolled fingerprints through
 * FingerprintManagerCompat, and whether the biometric or fingerprint permission is granted.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.Core.Hardware.Fingerprint;

namespace ObriMex.Droid.Services
{
    /// <summary>
    /// What the device offers for biometric authentication.
    /// </summary>
    public static class BiometricAuthUtils
    {
        /// <summary>
        /// BiometricPrompt exists from API 28.
        /// </summary>
        public static bool IsSdkVersionSupported => Build.VERSION.SdkInt >= BuildVersionCodes.P;

        /// <summary>
        /// Uses the same API 28 test as IsSdkVersionSupported.
        /// </summary>
        public static bool IsBiometricPromptEnabled => Build.VERSION.SdkInt >= BuildVersionCodes.P;

        public static bool IsHardwareSupported(Context context)
        {
            return FingerprintManagerCompat.From(context).IsHardwareDetected;
        }

        public static bool IsFingerprintAvailable(Context context)
        {
            return FingerprintManagerCompat.From(context).HasEnrolledFingerprints;
        }

        public static bool IsPermissionGranted(Context context)
        {
            // Either permission is enough, because UseBiometric exists only from API 28 while
            // older levels use UseFingerprint.
            return ContextCompat.CheckSelfPermission(context, Manifest.Permission.UseBiometric) == Permission.Granted
                   || ContextCompat.CheckSelfPermission(context, Manifest.Permission.UseFingerprint) == Permission.Granted;
        }
    }
}

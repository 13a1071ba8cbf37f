// Stand-in for Mono.Android: android.hardware.fingerprint.FingerprintManager facts (the sensor is there; enrolment from DeviceHost).
namespace Android.Hardware.Fingerprints
{
    public class FingerprintManager : Java.Lang.Object
    {
        internal static readonly FingerprintManager Instance = new FingerprintManager();

        FingerprintManager()
        {
        }
    }
}

// Stand-in for Mono.Android: android.os.Build, the facts of the stand-in phone (Android 13, API 33).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        LollipopMr1 = 22,
        O = 26,
        P = 28,
        Q = 29,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static string Manufacturer => "Google";

        public static string Model => "Pixel 7";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

            public static string Release => "13";
        }
    }
}

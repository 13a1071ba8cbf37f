// Stand-in for ZXingNetMobile: the Android permission callback the app hands its results to.
using Android.Content.PM;

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        /// <summary>
        /// Completes the scanner's own camera permission requests. The scanner here never asks on its
        /// own (the app asks through Xamarin.Essentials), so no request is pending and the result is
        /// not for it.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

// Stand-in for ZXing.Net.Mobile's Android PermissionsHandler: the camera permission results the activity forwards.
using System;

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        /// <summary>
        /// The activity forwards every permission result here so the scanner's own camera
        /// permission requests can complete. The headless scanner asks for no permission (the app
        /// asks through Essentials), so no request is pending and there is nothing to complete.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}

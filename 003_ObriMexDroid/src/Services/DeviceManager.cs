using ObriMex.Services;
using Xamarin.Essentials;

namespace ObriMex.Droid.Services
{
    public class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// Android keeps the app's data readable whenever the app runs.
        /// </summary>
        public bool IsProtectedDataAvailable => true;

        public void CopyToClipboard(string text)
        {
            Clipboard.SetTextAsync(text);
        }
    }
}

/*
 * Declares a protected-data availability flag and copying text to the clipboard.
 */
namespace ObriMex.Services
{
    public interface IDeviceManager
    {
        bool IsProtectedDataAvailable { get; }

        void CopyToClipboard(string text);
    }
}

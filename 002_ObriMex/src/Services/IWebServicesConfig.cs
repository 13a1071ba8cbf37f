/*
 * Declares a settable platform-and-version string and an API version number.
 */
namespace ObriMex.Services
{
    public interface IWebServicesConfig
    {
        string PlatformAndVersion { get; set; }

        int ApiVersion { get; set; }
    }
}

/*
 * Declares reading the app's version, build and combined version strings.
 */
namespace ObriMex.Services
{
    public interface IAppVersionService
    {
        string GetVersion();

        string GetBuild();

        string GetFullVersion();
    }
}

/*
 * Declares an interface with no members, so implementing it requires nothing.
 */
namespace ObriMex.Services
{
    public interface IDeviceInfo
    {
    }
}

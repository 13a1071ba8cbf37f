/*
 * Declares async get, set and delete of string values by key, plus a synchronous key check.
 */
using System.Threading.Tasks;

namespace ObriMex.Services
{
    public interface ISecureStorageService
    {
        Task<string> GetValue(string key);

        Task<bool> SetValue(string key, string value);

        Task<bool> DeleteKey(string key);

        bool HasKey(string key);
    }
}

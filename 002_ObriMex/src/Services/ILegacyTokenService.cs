using System.Threading.Tasks;

namespace ObriMex.Services
{
    /// <summary>
    /// Reads the tokens that the old app left in the platform's store.
    /// </summary>
    public interface ILegacyTokenService
    {
        object Context { get; set; }

        string GetLegacyToken(int index);

        int GetLegacyTokenCount();

        Task RemoveLegacyToken(int index);
    }
}

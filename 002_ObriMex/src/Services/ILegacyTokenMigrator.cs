/*
 * Declares running the token migration and exposing the migrated tokens.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObriMex.Models;

namespace ObriMex.Services
{
    public interface ILegacyTokenMigrator
    {
        List<TokenModel> MigratedTokens { get; }

        Task<bool> Migrate();
    }
}

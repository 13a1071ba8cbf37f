/*
 * Moves tokens from a legacy store into the current token service, keeping progress in one flags
 * row so a run can go on from where an earlier one stopped. Migrate reads the flags, then reads
 * each legacy token by index, parses it and skips any whose hash is already recorded. It hands the
 * rest to MigrateTokenAsync, which creates the new token, saves it and writes its encrypted secret
 * to secure storage. After each success the flags row is saved before the legacy entry is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ObriMex.Database;
using ObriMex.Models;

namespace ObriMex.Services
{
    public class LegacyTokenMigrator : ILegacyTokenMigrator
    {
        private readonly ILegacyTokenService _legacyTokenService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IRepository<TokenMigrationFlagsModel> _migrationRepository;
        private readonly ITokenService _tokenService;
        private readonly ISecureStorageService _secureStorageService;

        public const string LegacyTokenCountKey = "LegacyTokenCount";
        public const string LegacyTokenMigratedCountKey = "LegacyTokenMigratedCount";

        /// <summary>
        /// Cleared at the start of each Migrate call, so it holds only the tokens created by the
        /// latest run.
        /// </summary>
        public List<TokenModel> MigratedTokens { get; }

        /// <summary>
        /// Uses a SQLite repository factory; the overload below takes the factory as a parameter
        /// instead.
        /// </summary>
        public LegacyTokenMigrator(ILegacyTokenService legacyTokenService, ITokenService tokenService, ISecureStorageService secureStorageService, IAnalyticsService analyticsService) : this(legacyTokenService, tokenService, secureStorageService, analyticsService, new SqliteRepositoryFactory())
        {
        }

        public LegacyTokenMigrator(ILegacyTokenService legacyTokenService, ITokenService tokenService, ISecureStorageService secureStorageService, IAnalyticsService analyticsService, IRepositoryFactory repositoryFactory)
        {
            MigratedTokens = new List<TokenModel>();
            _legacyTokenService = legacyTokenService;
            _analyticsService = analyticsService;
            // Only the migration flags get a repository here; tokens themselves are stored through
            // the token service.
            _migrationRepository = repositoryFactory.Create<TokenMigrationFlagsModel>();
            _tokenService = tokenService;
            _secureStorageService = secureStorageService;
        }

        public async Task<bool> Migrate()
        {
            MigratedTokens.Clear();
            try
            {
                // Get migration status from the db
                var migrationFlagsList = await _migrationRepository.GetDataListAsync();
                // Only the first row is used; any further rows are ignored.
                var migrationFlags = migrationFlagsList.FirstOrDefault();

                // check if all tokens are migrated
                if (migrationFlags != null && migrationFlags.MigratedTokenCount >= migrationFlags.LegacyTokenCount)
                {
                    return false;
                }

                // if it does not exist , first time migration
                if (migrationFlags == null)
                {
                    // A new row starts with zero counts and an empty hash list. It is inserted at
                    // once so later UpdateData calls have a row to change.
                    migrationFlags = new TokenMigrationFlagsModel()
                    {
                        Id = Guid.NewGuid(),
                        LegacyTokenCount = 0,
                        MigratedTokenCount = 0,
                        MigratedTokens = string.Empty
                    };

                    await _migrationRepository.InsertData(migrationFlags);
                }

                // The legacy count is read again on every run; the stored value is what earlier runs
                // migrated plus what is still left in the legacy store, so it stays above the
                // migrated count while any legacy token remains.
                var count = _legacyTokenService.GetLegacyTokenCount();
                // For example, 2 tokens migrated before and 3 still in the legacy store give 5.
                // This value reaches the database only through the UpdateData that follows a
                // successful token.
                migrationFlags.LegacyTokenCount = migrationFlags.MigratedTokenCount + count;

                // Each index from 0 to count-1 is tried once. A failure at one index is tracked
                // and the loop moves on to the next.
                for (var i = 0; i < count; i++)
                {
                    _analyticsService.TrackEvent(AnalyticsEvents.TokenMigrationStarted, new Dictionary<string, string>
                    {
                        { "Message", $"Token index {i}. LegacyTokenCount:{count}" }
                    });

                    string tokenString;

                    try
                    {
                        // Blank strings and read exceptions are both tracked as reading failures
                        // and skip the index. Neither counts toward the migrated total.
                        tokenString = _legacyTokenService.GetLegacyToken(i);
                        if (string.IsNullOrWhiteSpace(tokenString))
                        {
                            _analyticsService.TrackEvent(AnalyticsEvents.TokenMigrationReadingFailed, new Dictionary<string, string>
                            {
                                { "Message", $"Token index {i}. Token string is null or empty" }
                            });
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        _analyticsService.TrackEvent(AnalyticsEvents.TokenMigrationReadingFailed, new Dictionary<string, string>
                        {
                            { "Message", $"Token index {i}.  {ex.Message}" }
                        });

                        Core.Log.Error("Source:LegacyTokenMigrator.Migrate(Read),Error:" + ex.Message, AnalyticsEvents.TokenMigrationReadingFailed.ToString(), ex);
                        continue;
                    }

                    try
                    {
                        // A token that cannot be parsed is tracked and skipped, and it stays in
                        // the legacy store.
                        if (!Helpers.LegacyTokenParser.TryParse(tokenString, out var parsedToken))
                        {
                            _analyticsService.TrackEvent(AnalyticsEvents.TokenMigrationParsingFailed, new Dictionary<string, string>
                            {
                                { "Message", $"Token index {i}." }
                            });
                            continue;
                        }

                        // Create a checker id for the token by hashing it and turning the hash into a guid
                        string check = new Guid(new MD5CryptoServiceProvider()
                                            .ComputeHash(Encoding.ASCII.GetBytes(parsedToken.Token))).ToString();

                        //Already migrated token skip
                        if (!string.IsNullOrWhiteSpace(migrationFlags.MigratedTokens) &&
                            migrationFlags.MigratedTokens.Contains(check))
                        {
                            continue;
                        }

                        // Null means the token service reported a length failure; such a token
                        // stays in the legacy store.
                        var tokenModel = await MigrateTokenAsync(parsedToken);

                        if (tokenModel == null)
                        {
                            _analyticsService.TrackEvent(AnalyticsEvents.TokenMigrationFailed, new Dictionary<string, string>
                            {
                                { "Message", $"Token index {i}. Token is null" }
                            });
                            continue;
                        }

                        MigratedTokens.Add(tokenModel);

                        // update migration status in db
                        migrationFlags.MigratedTokens += check;
                        migrationFlags.MigratedTokenCount++;
                        await _migrationRepository.UpdateData(migrationFlags);

                        // Remove the already migrated tokens
                        await _legacyTokenService.RemoveLegacyToken(i);

                        _analyticsService.TrackEvent(AnalyticsEvents.TokenMigrationSuccess, new Dictionary<string, string>
                        {
                            { "Message", $"Token index {i}." }
                        });
                    }
                    catch (Exception exception)
                    {
                        _analyticsService.TrackEvent(AnalyticsEvents.TokenMigrationFailed, new Dictionary<string, string>
                        {
                            { "Message", $"Token index {i}. {exception.Message}" }
                        });
                        Core.Log.Error("Source:LegacyTokenMigrator.Migrate(Migrate),Error:" + exception.Message, AnalyticsEvents.TokenMigrationFailed.ToString(), exception);
                    }
                }

                // True only when this run added at least one token. A run that meets only
                // duplicates or failures returns false.
                return count > 0 && MigratedTokens.Count > 0;
            }
            catch (Exception ex)
            {
                // Errors outside the per-token blocks, such as a repository failure, end the run
                // with false. Tokens already added stay in MigratedTokens.
                Core.Log.Error("Source:LegacyTokenMigrator.Migrate,Error:" + ex.Message, AnalyticsEvents.TokenMigrationFailed.ToString(), ex);
                return false;
            }
        }

        private async Task<TokenModel> MigrateTokenAsync(TokenModel parsedToken)
        {
            // Secrets of length 13 or 16 are classed as "LorviLin"; every other length is
            // "Unknown".
            var tokenType = (parsedToken.Token.Length == 13 || parsedToken.Token.Length == 16) ? TokenModel.LORVILIN_ISSUER : "Unknown";
            var tokenResult = _tokenService.GetSoftToken(parsedToken.Token, parsedToken.User, parsedToken.Display, parsedToken.EnrolUrl, parsedToken.Period, tokenType);

            // These flags are copied before the status check. A token with no enrol URL is marked
            // as created manually.
            tokenResult.Token.IsPushEnabled = parsedToken.IsPushEnabled;
            tokenResult.Token.IsUnlockingRequired = parsedToken.IsUnlockingRequired;
            tokenResult.Token.IsCreatedManually = string.IsNullOrWhiteSpace(parsedToken.EnrolUrl);

            // Only LengthFailed stops the migration here; any other status is added and stored.
            if (tokenResult.Status == Models.Enums.TokenResult.LengthFailed)
            {
                return null;
            }

            await _tokenService.AddTokenAsync(tokenResult.Token);

            // The secret is encrypted with App.Password and stored under the token id as text.
            // Reading it back needs both that key and the same password.
            var encryptedToken = Helpers.StringCipherHelper.Encrypt(tokenResult.Token.Token, App.Password);
            await _secureStorageService.SetValue(tokenResult.Token.TokenId.ToString(), encryptedToken);

            return tokenResult.Token;
        }
    }
}

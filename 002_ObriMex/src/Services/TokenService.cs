/*
 * Creates, stores and uses one-time-passcode soft tokens. A secret comes either from a scanned QR
 * string or from manual entry and goes through GetSoftToken. GetSoftToken checks the secret's
 * length, expands 13-character secrets with a suffix derived from the device id, and computes a
 * first passcode and a check code. For QR tokens it may then auto-enrol with the server before the
 * QR flags are copied onto the model. Token rows are kept in a repository, while push lookups read
 * each secret from secure storage and decrypt it. Enrolment, push registration and password reset
 * each send a hashed seed derived from the same expanded secret, so they depend on the device id
 * staying the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObriMex.Core;
using ObriMex.Database;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.Models.Enums;
using ObriMex.Theming;

namespace ObriMex.Services
{
    /// <summary>
    /// Keeps no token state in fields; each call reads the repository or secure storage afresh.
    /// </summary>
    public class TokenService : ITokenService
    {
        private readonly IWebServices _webServices;
        private readonly IPasscodeService _passcodeService;
        /// <summary>
        /// Created once from the factory in the constructor; AddTokenAsync, DeleteTokenAsync and
        /// the lookups all work on its TokenModel rows.
        /// </summary>
        private readonly IRepository<TokenModel> _tokenRepository;
        /// <summary>
        /// Holds each token's encrypted secret under the token's TokenId string, as read back in
        /// GetTokenBasedOnPayload.
        /// </summary>
        private readonly ISecureStorageService _secureStorageService;
        /// <summary>
        /// The device id feeds the suffix that EnlargeSecretToken appends to 13-character secrets,
        /// so every seed derived from such a secret depends on it.
        /// </summary>
        private readonly IDeviceIdService _deviceIdService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IThemeService _themeService;

        /// <summary>
        /// Convenience constructor that uses a SqliteRepositoryFactory for token storage.
        /// </summary>
        public TokenService(
            IWebServices webServices,
            IPasscodeService passcodeService,
            ISecureStorageService secureStorageService,
            IDeviceIdService deviceIdService,
            IAnalyticsService analyticsService,
            IThemeService themeService)
            : this(webServices, passcodeService, secureStorageService, new SqliteRepositoryFactory(), deviceIdService, analyticsService, themeService)
        {

        }

        public TokenService(
            IWebServices webServices,
            IPasscodeService passcodeService,
            ISecureStorageService secureStorageService,
            IRepositoryFactory repositoryFactory,
            IDeviceIdService deviceIdService,
            IAnalyticsService analyticsService,
            IThemeService themeService)
        {
            _secureStorageService = secureStorageService;
            _webServices = webServices;
            _passcodeService = passcodeService;
            _tokenRepository = repositoryFactory.Create<TokenModel>();
            _deviceIdService = deviceIdService;
            _analyticsService = analyticsService;
            _themeService = themeService;
        }

        /// <summary>
        /// Turns a scanned QR string into a token and may enrol it with the server. A parse
        /// exception gives QrScanParsingFailed with a null token. A LengthFailed result from
        /// GetSoftToken also carries a null token, which is why every later step that touches Token
        /// first checks for that status.
        /// </summary>
        public async Task<TokenCreationResult> ComposeSoftTokenFromQrAsync(string scanResult)
        {
            QrParseResult parsedScanResult;
            try
            {
                parsedScanResult = QrResultParser.Parse(scanResult);
            }
            catch (Exception ex)
            {
                Log.Error("TokenService.ComposeSoftTokenFromQrAsync SoftToken parsing error", ex);
                return new TokenCreationResult(TokenResult.QrScanParsingFailed, null);
            }

            var secret = parsedScanResult.Secret;

            var tokenResult = GetSoftToken(
                secret,
                parsedScanResult.User,
                parsedScanResult.Display,
                parsedScanResult.EnrolUrl,
                parsedScanResult.Period,
                parsedScanResult.Issuer);

            if (tokenResult.Status != TokenResult.LengthFailed)
            {
                // The flag set here survives enrolment because SendEnrolPostRequest returns the
                // same TokenModel instance in every outcome.
                tokenResult.Token.IsUnlockingRequired = SoftTokenFlagsHelper.IsUnlockingRequired(parsedScanResult.Flags);
            }

            var isAutoEnrolEnabled = SoftTokenFlagsHelper.IsAutoEnrolmentEnabled(parsedScanResult.Flags);

            if (tokenResult.Status != TokenResult.LengthFailed && isAutoEnrolEnabled)
            {
                // The local secret is expanded the same way GetHashedSeed does it, so the hashed
                // seed sent at enrolment equals what the register and reset calls later send for
                // the same unexpanded secret on this device.
                if (secret.Length == 13)
                {
                    EnlargeSecretToken(ref secret, out int suffix, _deviceIdService.GetDeviceId());
                }
                var hashedSeed = CalculateHashedSeed(_passcodeService, secret);

                // On success the status becomes Success, replacing SplitToken. On any failure it
                // becomes AutoEnrolFailed, but the token is still returned, so the flag steps
                // below still apply to it.
                tokenResult = await SendEnrolPostRequest(
                    scanResult,
                    tokenResult.Token,
                    hashedSeed,
                    tokenResult.Status);
            }

            if (tokenResult.Status != TokenResult.LengthFailed &&
                SoftTokenFlagsHelper.IsPushEnabled(parsedScanResult.Flags))
            {
                tokenResult.Token.IsPushEnabled = true;
            }

            if (tokenResult.Status != TokenResult.LengthFailed && SoftTokenFlagsHelper.IsLocationEnabled(parsedScanResult.Flags))
            {
                tokenResult.Token.IsLocationRequired = true;
            }

            // Depends on both flags having been set above, so this check has to stay after the
            // unlocking and push steps.
            if (tokenResult.Status != TokenResult.LengthFailed && tokenResult.Token.IsUnlockingRequired && tokenResult.Token.IsPushEnabled)
            {
                tokenResult.Token.IsBothPushAndBio = true;
            }

            return tokenResult;
        }

        /// <summary>
        /// Manual entry uses the user name as display name, the default issuer and a 30-second
        /// period, so only 13- or 16-character secrets pass. A LengthFailed result has no token to
        /// mark.
        /// </summary>
        public TokenCreationResult ComposeSoftTokenFromManual(string user, string secret)
        {
            var tokenResult = GetSoftToken(secret, user, user);

            if (tokenResult.Status != TokenResult.LengthFailed)
            {
                tokenResult.Token.IsCreatedManually = true;
            }

            return tokenResult;
        }

        public async Task RegisterPushNotificationToken(TokenModel token, string pushNotificationToken)
        {

            // The hashed seed is derived from whatever token.Token holds, expanded first if it has
            // 13 characters; request failures are logged or tracked inside SendRegisterPostRequest
            // rather than thrown.
            var hashedSeed = GetHashedSeed(token.Token, token.Period);

            await SendRegisterPostRequest(token, pushNotificationToken, hashedSeed);
        }

        public async Task ResetPasswordRequest(TokenModel token, string pushNotificationToken)
        {

            var hashedSeed = GetHashedSeed(token.Token, token.Period);

            await SendResetPasswordRequest(token, pushNotificationToken, hashedSeed);
        }

        /// <summary>
        /// Unlike ResetPasswordRequest, this hands the raw response back, which is null when the
        /// request threw.
        /// </summary>
        public async Task<HttpResponseMessage> ResetNewPasswordRequest(TokenModel token, string newPassword)
        {
            var hashedSeed = GetHashedSeed(token.Token, token.Period);

            return await SendNewResetPasswordRequest(token, newPassword, hashedSeed);
        }

        public async Task<List<TokenModel>> GetTokensAsync()
        {
            return await _tokenRepository.GetDataListAsync();
        }

        /// <summary>
        /// Replaces rather than duplicates: any stored token with the same EnrolUrl and User,
        /// compared case-insensitively, is deleted first (stored "X"/"bob" matches new "x"/"Bob").
        /// Stored rows with a blank EnrolUrl or User are never matched, so manually created tokens,
        /// whose EnrolUrl is empty, are kept alongside new ones.
        /// </summary>
        public async Task AddTokenAsync(TokenModel tokenModel)

        {
            var tokensFromDb = await GetTokensAsync();
            if (tokensFromDb.Any())
            {
                var deleteItems = tokensFromDb.Where(t =>
                    !string.IsNullOrWhiteSpace(t.EnrolUrl)
                    && !string.IsNullOrWhiteSpace(t.User)
                    && t.EnrolUrl.Equals(tokenModel.EnrolUrl, StringComparison.InvariantCultureIgnoreCase)
                    && t.User.Equals(tokenModel.User, StringComparison.InvariantCultureIgnoreCase)
                    );

                foreach (var item in deleteItems)
                {
                    // tokensFromDb is an already loaded list, so deleting rows from the repository
                    // while iterating does not change the sequence being filtered.
                    await DeleteTokenAsync(item.TokenId);
                }
            }

           await _tokenRepository.InsertData(tokenModel);
        }

        public async Task UpdateTokenAsync(TokenModel tokenModel)
        {
            await _tokenRepository.UpdateData(tokenModel);
        }

        public async Task DeleteTokenAsync(Guid tokenId)
        {
            // The row is looked up by id from a fresh full list because DeleteData takes the
            // model; an unknown id returns without doing anything.
            var tokenToBeDeleted = (await _tokenRepository.GetDataListAsync()).FirstOrDefault(t => t.TokenId == tokenId);

            if (tokenToBeDeleted == null)
            {
                return;
            }

            await _tokenRepository.DeleteData(tokenToBeDeleted);
        }

        /// <summary>
        /// Finds which stored token produced a push payload. The payload must be non-null and
        /// exactly 10 characters: two letters that give counters counted from 'A', then an
        /// 8-character hash. For example "CF" gives counters 2 and 5. For each token, both
        /// passcodes are regenerated at those counters and base32-encoded together. The first token
        /// whose encoding equals the hash exactly is returned, otherwise null.
        /// </summary>
        public async Task<TokenModel> GetTokenBasedOnPayload(string payload)
        {
            if (payload.Length != 10)
            {
                Log.Info($"Bad payload for getting the token when notification came");
                return null;
            }

            var counter1 = payload[0] - 'A';
            var counter2 = payload[1] - 'A';
            var hash = payload.Substring(2);

            var tokensFromDb = await _tokenRepository.GetDataListAsync();
            Log.Info($"{nameof(GetTokenBasedOnPayload)} Number of Tokens in storage:{tokensFromDb?.Count}");
            foreach (var tokenModel in tokensFromDb)
            {
                // Secrets come from secure storage, not from the repository row; a token with no
                // stored value is skipped.
                var stringEncodedVal = await _secureStorageService.GetValue(tokenModel.TokenId.ToString());

                if (string.IsNullOrWhiteSpace(stringEncodedVal))
                {
                    Log.Info($"Failed to read encrypted value for token");
                    continue;
                }

                //after decryption we acquire the initial token
                tokenModel.Token = StringCipherHelper.Decrypt(stringEncodedVal, App.Password);

                // Decryption uses App.Password and writes the result into tokenModel.Token, so a
                // returned model carries its secret for later GetHashedSeed calls; a blank result
                // skips the token.
                if (string.IsNullOrWhiteSpace(tokenModel.Token))
                {
                    Log.Info("Failed to decrypt token");
                    continue;
                }

                var token = tokenModel.Token;

                // Same seed rule as elsewhere: 13 characters are expanded with the device suffix,
                // anything else is decoded as plain base32. Expanding through the local copy
                // leaves tokenModel.Token unexpanded.
                var seed = token.Length == 13
                    ? EnlargeSecretToken(ref token, out _, _deviceIdService.GetDeviceId())
                    : SoftTokenBase32Helper.Base32Decode(token);

                // The counters come from the payload rather than from the clock, so the match does
                // not depend on when the notification is handled.
                var generatedPassCode1 = _passcodeService.GeneratePasscode(seed, counter1);
                var generatedPassCode2 = _passcodeService.GeneratePasscode(seed, counter2);

                var generatedHash = SoftTokenBase32Helper.Base32EncodeTwoIntegers(
                    Convert.ToInt32(generatedPassCode1),
                    Convert.ToInt32(generatedPassCode2));

                if (hash.Equals(generatedHash))
                {
                    return tokenModel;
                }

                Log.Info("TokenService: Hash is not equal");
            }

            // Should not come here, but to be safe we check this condition too
            Log.Info("TokenService: Token not found for notification");
            return null;
        }

        /// <summary>
        /// Answers a challenge with the passcodes for the current counter and the next one, joined
        /// by one space, e.g. "123456 654321". The hex challenge is appended to the seed first; an
        /// empty challenge leaves the seed unchanged.
        /// </summary>
        public string GetChallengeResponse(string token, int period, string challenge)
        {
            var seed = token.Length == 13
                ? EnlargeSecretToken(ref token, out _, _deviceIdService.GetDeviceId())
                : SoftTokenBase32Helper.Base32Decode(token);

            var challengeBytes = SoftTokenBase32Helper.HexToBuffer(challenge);

            GetSeedForAccept(ref seed, challengeBytes);

            var tokenNo = _passcodeService.GetCounter(period);
            var nextTokenNo = tokenNo + 1;

            var passcode = _passcodeService.GeneratePasscode(seed, tokenNo);
            var nextPasscode = _passcodeService.GeneratePasscode(seed, nextTokenNo);

            return $"{passcode} {nextPasscode}";
        }

        public string GetHashedSeed(string token, int period = 30)
        {
            // Expands a 13-character token so the hash matches the one sent at enrolment; the ref
            // assignment replaces only this parameter, not the caller's string.
            if (token.Length == 13)
            {
                EnlargeSecretToken(ref token, out _, _deviceIdService.GetDeviceId());
            }

            var hashedSeed = CalculateHashedSeed(_passcodeService, token);

            return hashedSeed;
        }

        /// <summary>
        /// Turns a 13-character secret into the full seed. SeedHelper derives a temporary seed from
        /// the secret, which is base32-decoded and then extended with a suffix computed from the
        /// device id. On return, secret holds the base32 form of the expanded seed and suffix holds
        /// the device value, which GetSoftToken passes on to the check code. The same secret on
        /// another device therefore gives a different seed.
        /// </summary>
        public static byte[] EnlargeSecretToken(ref string secret, out int suffix, string deviceId)
        {
            var decodedSeed = SoftTokenBase32Helper.Base32Decode(SeedHelper.GetTemporarySeed(secret));

            suffix = SeedHelper.CalculateLastThreeDigitsByDevideId(deviceId);

            decodedSeed = SeedHelper.ExpandSeed(decodedSeed, suffix);

            secret = SoftTokenBase32Helper.Base32Encode(decodedSeed);

            return decodedSeed;
        }

        /// <summary>
        /// Concatenates two SeedHelper hashes of the same secret, each made with its own fixed pair
        /// of parameters. Enrolment and GetHashedSeed both go through here, so they send the same
        /// value for the same expanded secret.
        /// </summary>
        private static string CalculateHashedSeed(IPasscodeService passcodeService, string secret)
        {
            var hashedSeed = SeedHelper.GenerateSeedHash(passcodeService, secret, 83, 73);

            var hashedSeed2 = SeedHelper.GenerateSeedHash(passcodeService, secret, 71, 78);

            return hashedSeed + hashedSeed2;
        }

        /// <summary>
        /// Builds the TokenModel without saving it. For the default issuer, 13 characters mean
        /// status SplitToken (expanded, with a check code using the device suffix), 16 characters
        /// mean a complete base32 secret (check code with suffix 0), and any other length gives
        /// LengthFailed with a null token. Other issuers accept any length: 13 characters are still
        /// expanded and checked, while any other length gets no check code and is only
        /// base32-decoded.
        /// </summary>
        public TokenCreationResult GetSoftToken(string secret, string user, string display, string enrolUrl = "", int period = 30, string issuer = TokenModel.LORVILIN_ISSUER)
        {
            //We don't know which token this is yet, so assume its normal by default
            var tokenResult = TokenResult.Success;
            byte[] lorviLinSeed = null;
            var checkCode = string.Empty;
            // The unexpanded secret is what gets stored, so the device expansion is repeated on
            // every later use.
            var originalSecret = secret;

            if (issuer == TokenModel.LORVILIN_ISSUER)
            {
                if (secret.Length == 13)
                {
                    lorviLinSeed = EnlargeSecretToken(ref secret, out int suffix, _deviceIdService.GetDeviceId());

                    checkCode = SeedHelper.GenerateCheckCode(_passcodeService, lorviLinSeed, suffix, period);
                    tokenResult = TokenResult.SplitToken;
                }
                else if (secret.Length == 16)
                {
                    lorviLinSeed = SoftTokenBase32Helper.Base32Decode(secret);

                    checkCode = SeedHelper.GenerateCheckCode(_passcodeService, lorviLinSeed, 0, period);
                }
                else
                {
                    Log.Debug("TokenService.SoftTokenResultAsync Token Length is not 13 or 16");
                    return new TokenCreationResult(TokenResult.LengthFailed, null);
                }
            }
            else
            {
                if (secret.Length == 13)
                {
                    lorviLinSeed = EnlargeSecretToken(ref secret, out int suffix, _deviceIdService.GetDeviceId());

                    checkCode = SeedHelper.GenerateCheckCode(_passcodeService, lorviLinSeed, suffix, period);
                    tokenResult = TokenResult.SplitToken;
                }

                // For a 13-character secret, secret already holds the expanded, re-encoded form at
                // this point.
                lorviLinSeed = SoftTokenBase32Helper.Base32Decode(secret);
            }

            // The first passcode shown is computed for the current counter of the chosen period.
            var counter = _passcodeService.GetCounter(period);
            var lorviLinGeneratedPassCode = _passcodeService.GeneratePasscode(lorviLinSeed, counter);

            if (string.IsNullOrWhiteSpace(display))
            {
                display = user;
            }

            // IsPeriodSixty is true only for a period of exactly 60.
            var tokenModel = new TokenModel
            {
                TokenId = Guid.NewGuid(),
                User = user,
                Display = display,
                Token = originalSecret,
                TimeProgress = new TimeProgress { IsPeriodSixty = period == 60 },
                EnrolUrl = enrolUrl,
                Passcode = lorviLinGeneratedPassCode,
                Period = period,
                CheckCode = checkCode
            };

            return new TokenCreationResult(tokenResult, tokenModel);
        }

        /// <summary>
        /// Posts the raw QR string, user, check code and hashed seed. Every failure stage (no
        /// response or a non-200 response, an empty body, a body that cannot be parsed, a Result
        /// other than "OK", or any exception) returns AutoEnrolFailed with the unchanged token.
        /// Only a parsed Result of "OK" returns Success.
        /// </summary>
        private async Task<TokenCreationResult> SendEnrolPostRequest(string qrCodeScanResult, TokenModel token, string hashedSeed, TokenResult tokenType)
        {
            try
            {
                var enrolResult = await _webServices.PostEnrolAsync(qrCodeScanResult, token.User, token.CheckCode, hashedSeed);

                // Requires exactly 200, not just any success code as the register call does.
                if (enrolResult == null || enrolResult.StatusCode != HttpStatusCode.OK)
                {
                    _analyticsService.TrackEvent(AnalyticsEvents.AutoEnrolFailed, new Dictionary<string, string>
                    {
                        {"Source", nameof(TokenService) + "." + nameof(SendEnrolPostRequest)},
                        {"Response", $"{enrolResult?.StatusCode}"}
                    });
                    Log.Error("TokenService.SendEnrolPostRequest PostEnrolAsync Failed");
                    return new TokenCreationResult(TokenResult.AutoEnrolFailed, token);
                }

                var enrolResponseContent = await enrolResult?.Content?.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(enrolResponseContent))
                {
                    _analyticsService.TrackEvent(AnalyticsEvents.AutoEnrolFailed, new Dictionary<string, string>
                    {
                        {"Source", nameof(TokenService) + "." + nameof(SendEnrolPostRequest)},
                        {"Message", "enrolResponseContent is null"}
                    });
                    return new TokenCreationResult(TokenResult.AutoEnrolFailed, token);
                }

                if (!ApiResponseBodyParser.TryParse(enrolResponseContent, out var responseBody))
                {
                    _analyticsService.TrackEvent(AnalyticsEvents.AutoEnrolFailed, new Dictionary<string, string>
                    {
                        {"Source", nameof(TokenService) + "." + nameof(SendEnrolPostRequest)},
                        {"Message", "Failed to parse enrolResponseContent"}
                    });
                    return new TokenCreationResult(TokenResult.AutoEnrolFailed, token);
                }

                if (!responseBody.Result.Equals("OK"))
                {
                    _analyticsService.TrackEvent(AnalyticsEvents.AutoEnrolFailed, new Dictionary<string, string>
                    {
                        {"Source", nameof(TokenService) + "." + nameof(SendEnrolPostRequest)},
                        {"Result", responseBody.Result ?? ""},
                        {"Message", "Result not OK"}
                    });
                    Log.Error("TokenService.SendEnrolPostRequest PostEnrolAsync Failed");
                    return new TokenCreationResult(TokenResult.AutoEnrolFailed, token);
                }

                _analyticsService.TrackEvent(AnalyticsEvents.AutoEnrolCompleted, new Dictionary<string, string>
                {
                    {"Source", nameof(TokenService) + "." + nameof(SendEnrolPostRequest)},
                    {"Result", responseBody.Result ?? ""}
                });

                return responseBody.Result.Equals("OK")
                    ? new TokenCreationResult(TokenResult.Success, token)
                    : new TokenCreationResult(tokenType, token);
            }
            catch (Exception e)
            {
                Log.Error(
                    $"Source:{nameof(TokenService)}.{nameof(SendEnrolPostRequest)},Message:Auto enrol failed",
                    AnalyticsEvents.AutoEnrolFailed.ToString(), e);
                return new TokenCreationResult(TokenResult.AutoEnrolFailed, token);
            }
        }

        /// <summary>
        /// Registers the push token for this token's enrol URL and user, then saves any theme
        /// resources the server returns and applies the resulting theme. Every failure is logged or
        /// tracked and the method returns normally, so callers get no result.
        /// </summary>
        private async Task SendRegisterPostRequest(TokenModel token, string pushNotificationToken, string hashedSeed)
        {
            try
            {
                var registerResponse = await _webServices.PostRegisterAsync(token.EnrolUrl, token.User, pushNotificationToken, hashedSeed);

                if (registerResponse == null)
                {
                    _analyticsService.TrackEvent(
                        AnalyticsEvents.PushNotificationDeviceTokenRegistrationFailed, new Dictionary<string, string>
                        {
                            {"Message", "Failed to communicate with server"}
                        });
                    Log.Error("TokenService.SendRegisterPostRequest PostRegisterAsync Failed: registerResponse is null");
                    return;
                }

                if (!registerResponse.IsSuccessStatusCode)
                {
                    _analyticsService.TrackEvent(
                        AnalyticsEvents.PushNotificationDeviceTokenRegistrationFailed, new Dictionary<string, string>
                        {
                            {"Message", $"StatusCode: {registerResponse.StatusCode}"}
                        });
                    return;
                }

                var responseContent = await registerResponse?.Content?.ReadAsStringAsync();
                ApiResponseBody apiResponse;
                if (ApiResponseBodyParser.TryParse(responseContent, out apiResponse))
                {
                    if (apiResponse.Result != "OK")
                    {
                        _analyticsService.TrackEvent(AnalyticsEvents.PushNotificationDeviceTokenRegistrationFailed, new Dictionary<string, string>
                        {
                            {"Message", $"APIResult: {apiResponse.Result}"}
                        });
                        return;
                    }
                    else
                    {
                        _analyticsService.TrackEvent(AnalyticsEvents.PushNotificationDeviceTokenRegistrationSuccess);
                    }
                }
                else
                {
                    _analyticsService.TrackEvent(AnalyticsEvents.PushNotificationDeviceTokenRegistrationFailed);
                    Log.Error("TokenService.SendRegisterPostRequest Failed to Parse API response");
                    return;
                }

                // A save starts as each resource is parsed, and the saves run side by side.
                // WhenAll waits for all of them, so the theme is loaded only after every save has
                // finished.
                var tasks = new List<Task>();

                foreach (var resource in apiResponse.Resources)
                {
                    // The TryParse return value is ignored; a null out value is what skips a
                    // resource.
                    ThemeParser.TryParse(resource, out ThemeResourceResponse themeResourceResponse);
                    if (themeResourceResponse != null)
                    {
                        tasks.Add(_themeService.SaveResource(token.EnrolUrl, themeResourceResponse));
                    }
                }

                try
                {
                    await Task.WhenAll(tasks);

                    try
                    {
                        var themeStyleModel = await _themeService.LoadTheme(token.EnrolUrl);
                        _themeService.ApplyTheme(themeStyleModel);

                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to Apply theme for " + token.EnrolUrl , e);
                    }
                }
                catch (TaskCanceledException)
                {
                    // A cancelled save ends the method quietly and the theme is not loaded.
                    return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // Any other save failure is logged and also skips loading the theme.
                    Log.Error("Failed to save resource files", e);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"TokenService.SendRegisterPostRequest Error", ex);
            }
        }

        /// <summary>
        /// Same request flow as registration, but against the reset endpoint and with no theme
        /// handling. Null, non-success and non-OK responses return silently; only a body that
        /// cannot be parsed is logged and tracked.
        /// </summary>
        private async Task SendResetPasswordRequest(TokenModel token, string pushNotificationToken, string hashedSeed)
        {
            try
            {
                var registerResponse = await _webServices.PostResetPasswordAsync(token.EnrolUrl, token.User, pushNotificationToken, hashedSeed);
                
                if (registerResponse == null)
                {
                    return;
                }

                if (!registerResponse.IsSuccessStatusCode)
                {
                    return;
                }

                var responseContent = await registerResponse?.Content?.ReadAsStringAsync();
                ApiResponseBody apiResponse;
                if (ApiResponseBodyParser.TryParse(responseContent, out apiResponse))
                {
                    if (apiResponse.Result != "OK")
                    {
                        return;
                    }
                }
                else
                {
                    _analyticsService.TrackEvent(AnalyticsEvents.PushNotificationDeviceTokenRegistrationFailed);
                    Log.Error("TokenService.SendResetPasswordRequest Failed to Parse API response");
                    return;
                }


            }
            catch (Exception ex)
            {
                Log.Error($"TokenService.SendResetPasswordRequest Error", ex);
            }
        }

        /// <summary>
        /// Sends the new password together with the token's stored Passcode; an exception is logged
        /// and becomes a null result, which ResetNewPasswordRequest passes through.
        /// </summary>
        private async Task<HttpResponseMessage> SendNewResetPasswordRequest(TokenModel token, string newPassword, string hashedSeed)
        {
            try
            {
                return await _webServices.PostResetPasswordRequestAsync(token.EnrolUrl, token.User, newPassword, hashedSeed, token.Passcode);
            }
            catch (Exception ex)
            {
                Log.Error($"TokenService.SendResetPasswordRequest Error", ex);
                return null;
            }
        }

        /// <summary>
        /// Appends the challenge bytes after the seed. For example, a 10-byte seed and a 4-byte
        /// challenge give a 14-byte seed whose last 4 bytes are the challenge. An empty challenge
        /// leaves the seed reference untouched.
        /// </summary>
        private void GetSeedForAccept(ref byte[] seed, byte[] challenge)
        {
            if (challenge.Length == 0)
            {
                return;
            }

            int seedLength = seed.Length;
            int challengeLength = challenge.Length;
            byte[] seedForAccept = new byte[seedLength + challengeLength];

            for (int i = 0; i < seedLength; i++)
            {
                seedForAccept[i] = seed[i];
            }

            for (int i = 0; i < challengeLength; i++)
            {
                seedForAccept[seedLength + i] = challenge[i];
            }

            seed = seedForAccept;
        }
    }
}

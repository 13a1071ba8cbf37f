/*
 * Declares creating tokens from a QR scan or manual entry, storing the token list, sending push
 * and password-reset requests, and the helpers the push flow uses. App finds tokens with
 * GetTokensAsync and GetTokenBasedOnPayload, then answers a pending challenge with GetHashedSeed
 * and GetChallengeResponse, computed from the token's secret and period. Where a period has a
 * default, it is 30.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ObriMex.Models;

namespace ObriMex.Services
{
    public interface ITokenService
    {
        Task<TokenCreationResult> ComposeSoftTokenFromQrAsync(string scanResult);

        TokenCreationResult ComposeSoftTokenFromManual(string user, string secret);

        Task RegisterPushNotificationToken(TokenModel token, string pushNotificationToken);

        Task ResetPasswordRequest(TokenModel token, string pushNotificationToken);

        Task<HttpResponseMessage> ResetNewPasswordRequest(TokenModel token, string newPassword);

        Task<List<TokenModel>> GetTokensAsync();

        Task AddTokenAsync(TokenModel tokenModel);

        Task UpdateTokenAsync(TokenModel tokenModel);

        Task DeleteTokenAsync(Guid tokenId);

        Task<TokenModel> GetTokenBasedOnPayload(string payload);

        string GetChallengeResponse(string token, int period, string challenge);

        string GetHashedSeed(string token, int period = 30);

        TokenCreationResult GetSoftToken(string secret, string user, string display, string enrolUrl = "", int period = 30, string issuer = TokenModel.LORVILIN_ISSUER);
    }
}

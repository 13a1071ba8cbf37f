/*
 * Declares the HTTP calls to the token server: enrolment, push registration, password reset,
 * pending challenge lookup, accept and deny, organization settings and secret questions. Every
 * call returns the raw HttpResponseMessage, so callers such as App.SendAnswer check for null and
 * for the status code and parse the body themselves. The location flag on accept defaults to
 * false; App always passes it explicitly.
 */
using System.Net.Http;
using System.Threading.Tasks;
using ObriMex.Models;

namespace ObriMex.Services
{
    public interface IWebServices
    {
        Task<HttpResponseMessage> PostEnrolAsync(string qrCodeScanResult, string user, string checkCode, string hashedSeed);

        Task<HttpResponseMessage> PostRegisterAsync(string url, string user, string notificationToken, string hashedSeed);

        Task<HttpResponseMessage> PostResetPasswordAsync(string url, string user, string notificationToken, string hashedSeed);

        Task<HttpResponseMessage> PostResetPasswordRequestAsync(string url, string user, string newPassword, string hashedSeed, string totp);

        Task<HttpResponseMessage> PostGetPendingResponseAsync(string url, string user, string notificationToken, string hashedSeed);

        Task<HttpResponseMessage> PostAcceptResponseAsync(string url, string user, string challenge, string challengeResponse, string hashedSeed, bool isLocationRequired = false);

        Task<HttpResponseMessage> PostDenyResponseAsync(string url, string user, string challenge, string hashedSeed);

        Task<HttpResponseMessage> GetOrganizationResponseAsync(string url);

        Task<HttpResponseMessage> GetOrganizationQuestionWithSettingsAsync(string url, string hash, string user, string totp);

        Task<HttpResponseMessage> PostVerifyQuestionSecretAsync(string url, SecretQuestionRequestModel model, string user, string hash, string totp);
    }
}

/*
 * Sends a client's enrolment, registration, password-reset, pending-item, accept, deny and
 * secret-question requests to a server as HTTP POSTs, and fetches an organization's safe-location
 * list with one GET. Each public method follows the same path. It creates a fresh HttpClient,
 * builds a body of key=value pairs through Param, and signs that body in AddSignature with a
 * SHA-256 of the body plus a caller-supplied hashed seed. It then resolves the target with
 * GetEnrolURL and posts. Network failures are caught and logged, and the method returns null, so
 * callers have to handle a null response. The location-aware methods share the last known
 * coordinates through secure storage under the keys "lat" and "long".
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using ObriMex.Core;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.Theming;

namespace ObriMex.Services
{
    /// <summary>
    /// The only state that carries over between calls is the injected configuration and the
    /// "lat"/"long" entries in secure storage; each request builds its own client, body and URL.
    /// </summary>
    public class WebServices : IWebServices
    {
        /// <summary>
        /// Request timeout in milliseconds: 20000 ms gives the 20-second TimeSpan that
        /// CreateHttpClient sets on every client.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 20000;
        /// <summary>
        /// Supplies ApiVersion, appended to every enrol URL, and PlatformAndVersion, sent as the
        /// PLATFORM field by several content builders.
        /// </summary>
        private IWebServicesConfig _config { get; }

        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Source of the per-URL resource hashes that GetHashes flattens into the HASHES field.
        /// </summary>
        private readonly IThemeService _themeService;
        /// <summary>
        /// Keeps the last good coordinates so that a request made without a fresh location fix can
        /// still send a position.
        /// </summary>
        private readonly ISecureStorageService _secureStorageService;

        public WebServices(IWebServicesConfig webServicesConfig, IAnalyticsService analyticsService, IThemeService themeService, ISecureStorageService secureStorageService)
        {
            _config = webServicesConfig;
            _analyticsService = analyticsService;
            _themeService = themeService;
            _secureStorageService = secureStorageService;
        }

        /// <summary>
        /// The QR text must be an absolute URI or the Uri constructor throws before the try block,
        /// so the exception reaches the caller. The base URL comes from its "secenrol" query
        /// parameter; if that is absent the post goes to an empty URL, fails and gives null.
        /// </summary>
        public async Task<HttpResponseMessage> PostEnrolAsync(string qrCodeScanResult, string user, string checkCode, string hashedSeed)
        {
            HttpClient httpClient = CreateHttpClient();

            Uri qrCodeUri = new Uri(qrCodeScanResult);

            // ParseQueryString URL-decodes the values, so the secenrol entry is the decoded base
            // URL; Get returns null when the key is missing.
            NameValueCollection QueryStringparameters = HttpUtility.ParseQueryString(qrCodeUri.Query);

            string EnrolBaseUrl = QueryStringparameters.Get("secenrol");

            // The signed body carries the whole QR text as SOFTTOKENURL, not just the base URL
            // extracted above.
            var content = CreateEnrolContent(qrCodeScanResult, user, checkCode, hashedSeed);

            var enrolUrl = GetEnrolURL(EnrolBaseUrl);
            var stringContent = new StringContent(content, Encoding.UTF8);
            // Only the network call is guarded; building the content and URL above can still throw
            // to the caller.
            try
            {
                return await httpClient.PostAsync(enrolUrl, stringContent);
            }
            catch (Exception ex)
            {
                // Exceptions flagged as ignorable end the call with null and no log entry.
                // Connection failures are logged with the message only, and any other exception
                // with the exception object as well; both also end in null.
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostEnrolAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostEnrolAsync", ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Registers the notification token with the server; the same url is used both to look up
        /// theme resource hashes and as the enrol base URL.
        /// </summary>
        public async Task<HttpResponseMessage> PostRegisterAsync(string url, string user, string notificationToken, string hashedSeed)
        {
            HttpClient httpClient = CreateHttpClient();

            // Awaited before the try, so an exception while fetching the theme hashes reaches the
            // caller instead of producing null.
            string content = await CreateRegisterContent(url, user, notificationToken, hashedSeed);
            string registerUrl = GetEnrolURL(url);
            var stringContent = new StringContent(content, Encoding.UTF8);
            try
            {
                return await httpClient.PostAsync(registerUrl, stringContent);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostRegisterAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostRegisterAsync", ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Same shape as PostRegisterAsync, but the body's ACTION is FORGOTPASSWORD; the token
        /// again travels in DATA, with HASHES built from url.
        /// </summary>
        public async Task<HttpResponseMessage> PostResetPasswordAsync(string url, string user, string notificationToken, string hashedSeed)
        {
            HttpClient httpClient = CreateHttpClient();

            string content = await CreateResetPasswordContent(url, user, notificationToken, hashedSeed);
            var resetPasswordUrl = GetEnrolURL(url);
            var stringContent = new StringContent(content, Encoding.UTF8);
            try
            {
                return await httpClient.PostAsync(resetPasswordUrl, stringContent);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostRegisterAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostRegisterAsync", ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Posts the new password with the device coordinates and the totp value. The location step
        /// runs first and only on a best-effort basis, so the request still goes out without a
        /// position.
        /// </summary>
        public async Task<HttpResponseMessage> PostResetPasswordRequestAsync(string url, string user, string newPassword, string hashedSeed, string totp)
        {
            HttpClient httpClient = CreateHttpClient();

            // When no position is found these stay empty and are still sent as bare LATITUDE= and
            // LONGITUDE= fields.
            string lat = string.Empty;
            string longi = string.Empty;

            try
            {
                // Tries a fresh fix first, then the platform's last known fix, before falling back
                // to the values cached in secure storage.
                var currentLocation = await Location.GetCurrentLocation();
                if (currentLocation == null)
                {
                    currentLocation = await Location.GetLastKnownLocation();
                }
                if (currentLocation != null)
                {
                    // Invariant culture keeps a dot as the decimal separator, e.g. 19.4326 rather
                    // than 19,4326 under a comma locale, so the text is the same whatever the
                    // device settings.
                    lat = currentLocation.Latitude.ToString(CultureInfo.InvariantCulture);
                    longi = currentLocation.Longitude.ToString(CultureInfo.InvariantCulture);

                    // A successful fix overwrites the cached pair that this method's else branch
                    // and the other location-aware methods read back later.
                    await _secureStorageService.SetValue("lat", lat);
                    await _secureStorageService.SetValue("long", longi);
                }
                else
                {
                    var latitude = await _secureStorageService.GetValue("lat");
                    var longitude = await _secureStorageService.GetValue("long");

                    // Both cached values must be non-blank; if only one is stored, neither is used
                    // and the fields stay empty.
                    if (!string.IsNullOrWhiteSpace(latitude) && !string.IsNullOrWhiteSpace(longitude))
                    {
                        lat = latitude;
                        longi = longitude;
                    }
                }
            }
            catch (Exception ex)
            {
                // An ignorable location exception aborts the whole reset with null. Any other
                // exception is only logged, and execution continues to send the request without
                // coordinates.
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostRegisterAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostRegisterAsync", ex.Message, ex);
                }
            }

            string content = await CreateResetPasswordRequestContent(url, user, newPassword, hashedSeed, lat, longi, totp);
            var resetPassRequestUrl = GetEnrolURL(url);
            var stringContent = new StringContent(content, Encoding.UTF8);
            try
            {
                return await httpClient.PostAsync(resetPassRequestUrl, stringContent);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostRegisterAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostRegisterAsync", ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Posts a GETPENDING request with the same fields as registration: user, platform,
        /// notification token and theme hashes for url.
        /// </summary>
        public async Task<HttpResponseMessage> PostGetPendingResponseAsync(string url, string user, string notificationToken, string hashedSeed)
        {
            HttpClient httpClient = CreateHttpClient();

            string content = await CreateGetPendingContent(url, user, notificationToken, hashedSeed);

            var getPendingUrl = GetEnrolURL(url);
            var stringContent = new StringContent(content, Encoding.UTF8);
            try
            {
                return await httpClient.PostAsync(getPendingUrl, stringContent);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostGetPendingResponseAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostGetPendingResponseAsync", ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts a challenge by posting it with its response. Location work runs only when
        /// isLocationRequired is true; otherwise LATITUDE, LONGITUDE and MOCKPROVIDER go out as
        /// empty values.
        /// </summary>
        public async Task<HttpResponseMessage> PostAcceptResponseAsync(string url, string user, string challenge, string challengeResponse, string hashedSeed, bool isLocationRequired = false)
        {
            HttpClient httpClient = CreateHttpClient();

            string lat = string.Empty;
            string longi = string.Empty;
            string mockProvider = string.Empty;
            string ipAddress = string.Empty;

            try
            {
                if (isLocationRequired)
                {
                    var currentLocation = await Location.GetCurrentLocation();
                    if (currentLocation == null)
                    {
                        currentLocation = await Location.GetLastKnownLocation();
                    }

                    var ipadd = DisplayMulticastAddresses();
                    if (!string.IsNullOrWhiteSpace(ipadd))
                    {
                        ipAddress = ipadd;
                    }

                    if (currentLocation != null)
                    {
                        lat = currentLocation.Latitude.ToString(CultureInfo.InvariantCulture);
                        longi = currentLocation.Longitude.ToString(CultureInfo.InvariantCulture);
                        // Interpolating the bool gives "True" or "False", the same spelling the
                        // fallback branch below writes directly.
                        mockProvider = $"{currentLocation.IsFromMockProvider}";

                        await _secureStorageService.SetValue("lat", lat);
                        await _secureStorageService.SetValue("long", longi);
                    }
                    else
                    {
                        var latitude = await _secureStorageService.GetValue("lat");
                        var longitude = await _secureStorageService.GetValue("long");

                        if (!string.IsNullOrWhiteSpace(latitude) && !string.IsNullOrWhiteSpace(longitude))
                        {
                            lat = latitude;
                            longi = longitude;
                        }
                        else
                        {
                            // Logged when neither a live fix nor a complete cached pair exists, so
                            // the accept request goes out with empty coordinates.
                            Log.Info("Location.SecureStorageForLocationIsEmpty", null);
                        }

                        // Without a live fix the mock flag is reported as "False", whether or not
                        // cached coordinates are being sent.
                        mockProvider = "False";
                    }
                }
            }
            catch (Exception ex)
            {
                // Every location failure is first recorded at info level, including the ignorable
                // ones that then end the call with null.
                Log.Info($"Location.ExceptionOnLocation: {ex.Message}", null);
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostRegisterAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostRegisterAsync", ex.Message, ex);
                }
            }
            // The coordinate log is wrapped in its own try, so a failure there cannot stop the
            // accept request from being built and sent.
            try
            {
                Log.Info($"Location.SendToServer: Lat:{lat}-Long{longi}", null);
            }
            catch(Exception ex){ }
            
            string content = CreateAcceptContent(user, challenge, challengeResponse, hashedSeed, lat, longi, mockProvider, ipAddress);
            var acceptResponseUrl = GetEnrolURL(url);
            var stringContent = new StringContent(content, Encoding.UTF8);
            try
            {
                return await httpClient.PostAsync(acceptResponseUrl, stringContent);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostAcceptResponseAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostAcceptResponseAsync", ex.Message, ex);
                }
            }
            return null;
        }

        public static string DisplayMulticastAddresses()
        {
            try
            {
                string ipAddress = "";

                return ipAddress;

            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return string.Empty;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostRegisterAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostRegisterAsync", ex.Message, ex);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Keeps interfaces that are up and have at least one gateway address, then drops those
        /// whose type appears in excludeTypes. It returns null if reading the interface list
        /// throws.
        /// </summary>
        private static IEnumerable<NetworkInterface> GetAllNetworkInterfaces(IEnumerable<NetworkInterfaceType> excludeTypes)
        {
            try
            {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.GetIPProperties().GatewayAddresses.Any() && nic.OperationalStatus == OperationalStatus.Up);

                var excludeInterfaces = networkInterfaces
                    .Where(i => excludeTypes.Contains(i.NetworkInterfaceType));

                return networkInterfaces.Except(excludeInterfaces);

            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostRegisterAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostRegisterAsync", ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the organization's safe-location list with a GET; its address comes from
        /// GetOrganizationZoneURL rather than the enrol endpoint.
        /// </summary>
        public async Task<HttpResponseMessage> GetOrganizationResponseAsync(string url)
        {
            HttpClient httpClient = CreateHttpClient();

            // Built before the try, so a null url, or a value that is not an absolute URI, throws
            // to the caller instead of returning null.
            var organizationZoneUrl = GetOrganizationZoneURL(url);
            try
            {
                return await httpClient.GetAsync(organizationZoneUrl);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.GetOrganizationResponseAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.GetOrganizationResponseAsync", ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Posts GETUSERSECRETQUESTION to the enrol endpoint for url; the hash argument is the seed
        /// used to sign the body.
        /// </summary>
        public async Task<HttpResponseMessage> GetOrganizationQuestionWithSettingsAsync(string url, string hash, string user, string totp)
        {
            HttpClient httpClient = CreateHttpClient();

            var enrolUrl = GetEnrolURL(url);
            // The content is awaited while the StringContent is being built, outside the try.
            var stringContent = new StringContent(await CreateGetSecretQuestionContent(hash, user, totp), Encoding.UTF8);
            try
            {
                return await httpClient.PostAsync(enrolUrl, stringContent);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.GetOrganizationQuestionWithSettingsAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.GetOrganizationQuestionWithSettingsAsync", ex.Message, ex);
                }

            }
            return null;
        }

        /// <summary>
        /// Sends the chosen question id, converted with ToString, and the answer for verification;
        /// a null model throws before the try is reached.
        /// </summary>
        public async Task<HttpResponseMessage> PostVerifyQuestionSecretAsync(string url, SecretQuestionRequestModel model, string user, string hash, string totp)
        {
            HttpClient httpClient = CreateHttpClient();

            var enrolUrl = GetEnrolURL(url);

            var stringContent = new StringContent(await CreateVerifySecretQuestionContent(hash, model.OrganizationQuestionSecretId.ToString(), model.Answer, user, totp), Encoding.UTF8);
            try
            {
                return await httpClient.PostAsync(enrolUrl, stringContent);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostVerifyQuestionSecretAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostVerifyQuestionSecretAsync", ex.Message, ex);
                }

            }
            return null;
        }

        /// <summary>
        /// Rejects a challenge. Unlike accept, the location step always runs, and the HTTP client
        /// is created only after it finishes.
        /// </summary>
        public async Task<HttpResponseMessage> PostDenyResponseAsync(string url, string user, string challenge, string hashedSeed)
        {
            string lat = string.Empty;
            string longi = string.Empty;
            string mockProvider = string.Empty;
            string ipAddress = string.Empty;
            try
            {
                var currentLocation = await Location.GetCurrentLocation();
                if (currentLocation == null)
                {
                    currentLocation = await Location.GetLastKnownLocation();
                }

                var ipadd = DisplayMulticastAddresses();
                if (!string.IsNullOrWhiteSpace(ipadd))
                {
                    ipAddress = ipadd;
                }

                if (currentLocation != null)
                {
                    lat = currentLocation.Latitude.ToString(CultureInfo.InvariantCulture);
                    longi = currentLocation.Longitude.ToString(CultureInfo.InvariantCulture);
                    mockProvider = $"{currentLocation.IsFromMockProvider}";

                    await _secureStorageService.SetValue("lat", lat);
                    await _secureStorageService.SetValue("long", longi);
                }
                else
                {
                    var latitude = await _secureStorageService.GetValue("lat");
                    var longitude = await _secureStorageService.GetValue("long");

                    if (!string.IsNullOrWhiteSpace(latitude) && !string.IsNullOrWhiteSpace(longitude))
                    {
                        lat = latitude;
                        longi = longitude;
                    }

                    mockProvider = "False";
                }
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    // An ignorable location exception ends the call here with null, before any
                    // client or body is built.
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostRegisterAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostRegisterAsync", ex.Message, ex);
                }
            }

            HttpClient httpClient = CreateHttpClient();

            string content = CreateDenyContent(user, challenge, hashedSeed, lat, longi, mockProvider, ipAddress);
            var rejectResponseUrl = GetEnrolURL(url);
            var stringContent = new StringContent(content, Encoding.UTF8);
            try
            {
                return await httpClient.PostAsync(rejectResponseUrl, stringContent);
            }
            catch (Exception ex)
            {
                if (ExceptionHelperExtensions.ShouldIgnoreForLogging(ex))
                {
                    return null;
                }
                if (ExceptionHelperExtensions.IsConnectionException(ex))
                {
                    Log.Error("Message:Failed to connect to server,Source:WebServices.PostDenyResponseAsync", ex.Message);
                }
                else
                {
                    Log.Error("Source:WebServices.PostDenyResponseAsync", ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Turns a base URL into the enrol endpoint. For example, "Host/Path" becomes
        /// "host/path/secenrol/enrol.exe?ZenraroOnline=" followed by ApiVersion; "host/secenrol"
        /// and "host/secenrol/" both give "host/secenrol/enrol.exe?ZenraroOnline=" plus the
        /// version.
        /// </summary>
        private string GetEnrolURL(string enrolUrl)
        {
            // Null or empty input gives an empty string, so the later post fails and the public
            // method returns null.
            if (string.IsNullOrEmpty(enrolUrl))
            {
                return string.Empty;
            }

            string url = enrolUrl;
            // Lowercasing covers the whole string, including the path and any query text, not just
            // the host.
            url = url.ToLower();

            // Adding the slash first lets the single check below treat "/secenrol" and
            // "/secenrol/" the same way.
            if (url.EndsWith("/secenrol", StringComparison.OrdinalIgnoreCase))
            {
                url += "/";
            }

            if (!url.EndsWith("/secenrol/", StringComparison.OrdinalIgnoreCase))
            {
                // Avoids a double slash: a base ending in "/" gets "secenrol/", and any other base
                // gets "/secenrol/".
                url = url.EndsWith("/", StringComparison.OrdinalIgnoreCase) ? url + "secenrol/" : url + "/secenrol/";
            }
            // ApiVersion is appended as plain text after the fixed query key.
            url = url + "enrol.exe?ZenraroOnline=" + _config.ApiVersion.ToString();
            return url;
        }

        /// <summary>
        /// The organization code is the first dot-separated label of the host; for example, host
        /// "org1.zone.net" gives "org1", and the result ends in
        /// ".../SafeLocations/allByOrgCode/org1".
        /// </summary>
        private string GetOrganizationZoneURL(string Organizationurl)
        {
            // Only an empty string is handled here; null fails on Length and a relative URL fails
            // in the Uri constructor.
            if (Organizationurl.Length == 0)
            {
                return string.Empty;
            }

            string url = Organizationurl;
            url = url.ToLower();

            var uri = new Uri(url);
            string domain = uri.Host;
            string organizationCode = domain.Split('.')[0];

            // The path, if any, gives way to the gateway's; scheme, host and port stay.
            url = uri.GetLeftPart(UriPartial.Authority) + "/ApiGateway/api/organization/SafeLocations/allByOrgCode/";
            return url + organizationCode;
        }

        /// <summary>
        /// Derives the organization code the same way as GetOrganizationZoneURL. Unlike that
        /// method, it keeps the full lowercased URL, path included, and appends the
        /// question-settings route and the code.
        /// </summary>
        private string GetOrganizationQuestionWithSettings(string Orgurl)
        {
            string url = Orgurl.ToLower();
            var uri = new Uri(url);
            string domain = uri.Host;
            string organizationCode = domain.Split('.')[0];
            url = url + "/api/OrganizationQuestionSecret/GetOrganizationQuestionWithSettings/" + organizationCode;
            return url;
        }

        /// <summary>
        /// Same code derivation; the user is appended unescaped as the final path segment.
        /// </summary>
        private string GetVerifyQuestionSecretURL(string Orgurl, string user)
        {
            string url = Orgurl.ToLower();
            var uri = new Uri(url);
            string domain = uri.Host;
            string organizationCode = domain.Split('.')[0];
            url = url + "/api/QuestionSecretAnswer/VerifyQuestionSecret/" + organizationCode + "/" + user;
            return url;
        }

        /// <summary>
        /// Field order is fixed and is part of the signed text. Each key after the first carries
        /// its leading ampersand inside the key string.
        /// </summary>
        private string CreateEnrolContent(string qrCodeUrl, string user, string checkCode, string hashedSeed)
        {
            string platform = _config.PlatformAndVersion;

            string content = Param("ACTION", "ENROL") + Param("&USERID", user) + Param("&PLATFORM", platform) + Param("&SOFTTOKENURL", qrCodeUrl) + Param("&CHECKCODE", checkCode);

            return AddSignature(content, hashedSeed);
        }
        /// <summary>
        /// Sends the notification token in DATA and the flattened theme resource hashes for url in
        /// HASHES.
        /// </summary>
        private async Task<string> CreateResetPasswordContent(string url, string user, string notificationToken, string hashedSeed)
        {
            string platform = _config.PlatformAndVersion;

            string content = Param("ACTION", "FORGOTPASSWORD") + Param("&USERID", user) + Param("&PLATFORM", platform) + Param("&DATA", notificationToken) + Param("&HASHES", await GetHashes(url));

            return AddSignature(content, hashedSeed);
        }
        /// <summary>
        /// The new password travels in the DATA field, followed by the coordinates and the totp
        /// value in SOFTTOKEN.
        /// </summary>
        private async Task<string> CreateResetPasswordRequestContent(string url, string user, string newPassword, string hashedSeed, string lat, string longi, string totp)
        {
            string platform = _config.PlatformAndVersion;

            string content = Param("ACTION", "RESETPASSWORD") + Param("&USERID", user) + Param("&DATA", newPassword) + Param("&LATITUDE", lat) + Param("&LONGITUDE", longi) + Param("&SOFTTOKEN", totp);

            return AddSignature(content, hashedSeed);
        }
        /// <summary>
        /// The first parameter is the signing seed; callers pass their hash argument in that
        /// position.
        /// </summary>
        private async Task<string> CreateGetSecretQuestionContent(string hashedSeed, string user, string totp)
        {
            string content = Param("ACTION", "GETUSERSECRETQUESTION") + Param("&USERID", user) + Param("&SOFTTOKEN", totp);

            return AddSignature(content, hashedSeed);
        }
        /// <summary>
        /// QuestionId and SecretAnswer are mixed-case keys, unlike the other fields, and they are
        /// signed and sent exactly as written.
        /// </summary>
        private async Task<string> CreateVerifySecretQuestionContent(string hashedSeed, string questionId, string answer, string user, string totp)
        {
            string content = Param("ACTION", "VERIFYUSERSECRETQUESTION") + Param("&QuestionId", questionId) + Param("&SecretAnswer", answer) + Param("&USERID", user) + Param("&SOFTTOKEN", totp);

            return AddSignature(content, hashedSeed);
        }

        private async Task<string> CreateRegisterContent(string url, string user, string notificationToken, string hashedSeed)
        {
            string platform = _config.PlatformAndVersion;

            string content = Param("ACTION", "REGISTER") + Param("&USERID", user) + Param("&PLATFORM", platform) + Param("&DATA", notificationToken) + Param("&HASHES", await GetHashes(url));
            return AddSignature(content, hashedSeed);
        }

        /// <summary>
        /// Flattens the theme service's map into "key:value" pairs joined by commas; for example,
        /// {a:1, b:2} gives "a:1,b:2". Pairs appear in the map's enumeration order and are joined
        /// without escaping; Param then encodes the whole string as one value.
        /// </summary>
        private async Task<string> GetHashes(string url)
        {
            StringBuilder hashesString = new StringBuilder();

            var hashes = await _themeService.GetResourceHashes(url);

            if (hashes == null)
            {
                // A null map gives an empty HASHES value rather than an exception.
                return "";
            }

            foreach (var hash in hashes)
            {
                hashesString.Append(hash.Key + ":" + hash.Value + ",");
            }

            // TrimEnd removes the comma left after the last pair; an empty map yields an empty
            // string.
            return hashesString.ToString().TrimEnd(',');
        }

        private async Task<string> CreateGetPendingContent(string url, string user, string notificationToken, string hashedSeed)
        {
            string platform = _config.PlatformAndVersion;


            string content = Param("ACTION", "GETPENDING") + Param("&USERID", user) + Param("&PLATFORM", platform) + Param("&DATA", notificationToken) + Param("&HASHES", await GetHashes(url));

            return AddSignature(content, hashedSeed);
        }

        /// <summary>
        /// Empty coordinates and an empty mock flag still appear in the body as "LATITUDE=",
        /// "LONGITUDE=" and "MOCKPROVIDER=".
        /// </summary>
        private string CreateAcceptContent(string user, string challenge, string challengeResponse, string hashedSeed, string lat, string longi, string mockProvider, string ipAddress)
        {
            string content = Param("ACTION", "ACCEPT") + Param("&USERID", user) + Param("&CHALLENGE", challenge) + Param("&CHALLENGERESPONSE", challengeResponse) + Param("&LATITUDE", lat) + Param("&LONGITUDE", longi) + Param("&MOCKPROVIDER", mockProvider);
            return AddSignature(content, hashedSeed);
        }

        /// <summary>
        /// Same layout as CreateAcceptContent but without CHALLENGERESPONSE.
        /// </summary>
        private string CreateDenyContent(string user, string challenge, string hashedSeed, string lat, string longi, string mockProvider, string ipAddress)
        {
            string content = Param("ACTION", "DENY") + Param("&USERID", user) + Param("&CHALLENGE", challenge) + Param("&LATITUDE", lat) + Param("&LONGITUDE", longi) + Param("&MOCKPROVIDER", mockProvider);
            return AddSignature(content, hashedSeed);        
        }

        /// <summary>
        /// Computes a SHA-256 over the UTF-8 bytes of the body immediately followed by hashedSeed,
        /// with no separator. The digest goes through BufferToHex, and the result is appended as
        /// the final, encoded SIGNATURE field. Any change to field order, key spelling or value
        /// encoding in the content builders changes the signature.
        /// </summary>
        private string AddSignature(string content, string hashedSeed)
        {
            // The seed is appended to the already-encoded body, so the hash covers the encoded
            // text exactly as it is posted, minus the signature field itself.
            string signedText = content + hashedSeed;
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] bytes = utf8Encoding.GetBytes(signedText);
            var shaM = new SHA256Managed();

            byte[] sha256 = shaM.ComputeHash(bytes);
            string signature = SoftTokenBase32Helper.BufferToHex(sha256, string.Empty, string.Empty);
            return content + "&SIGNATURE=" + SoftTokenBase32Helper.UrlEncode(signature);
        }

        /// <summary>
        /// Only the value is escaped through SoftTokenBase32Helper.UrlEncode; the key is not, which
        /// is what lets callers embed the "&amp;" separator in the key.
        /// </summary>
        private string Param(string paramKey, string paramValue)
        {
            return paramKey + "=" + SoftTokenBase32Helper.UrlEncode(paramValue);
        }

        /// <summary>
        /// Every request gets a new client with the 20-second timeout and a Connection: close
        /// header, so no connection is reused from one call to the next.
        /// </summary>
        private HttpClient CreateHttpClient(string token = "")
        {
            var httpClient = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
                DefaultRequestHeaders = { ConnectionClose = true }
            };
            return httpClient;
        }
    }
}

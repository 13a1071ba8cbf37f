/*
 * Sets up the shared services, applies the current theme and answers push requests for stored
 * tokens. A foreground request enters HandleNotificationOnForeground, which shows a dialog and
 * then denies, accepts at once, or stores the request in static fields and starts device
 * authentication. That authentication returns through CallAuthentication or
 * CallResetAuthentication. Accepting and denying share AnswerPendingRequest, which wraps
 * SendAnswer: SendAnswer finds the token, fetches the server's pending challenge with a hashed
 * seed, posts the answer and maps each failure to an AcceptResult status. The static properties
 * carry state between these steps and to the Android project, so they must be set before
 * authentication calls back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using ObriMex.Controls;
using ObriMex.Core;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.PageModels;
using ObriMex.Services;
using ObriMex.Theming;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace ObriMex
{
    /// <summary>
    /// Starts on the tokens page inside the navigation container, and holds the state that the
    /// platform project and the pages share: the pending push request, background state and the
    /// device id. Push requests are answered here, whether they come in the foreground, from a
    /// notification action or after the device credential screen.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Key in Application.Current.Properties under which DeviceId is stored.
        /// </summary>
        private const string DeviceIdKey = "DeviceId";
        /// <summary>
        /// Set before the registrations run, so a second call returns early even if the first one
        /// threw partway.
        /// </summary>
        private static bool _dependenciesRegistered;

        /// <summary>
        /// Key of the cipher that protects token secrets in secure storage.
        /// </summary>
        public static string Password => "Lorvilin.SoftToken.Secrets.v1";

        /// <summary>
        /// Kept in Application.Current.Properties, so it survives restarts; null without a
        /// running application.
        /// </summary>
        public static string DeviceId
        {
            // Returns null both when no application is running and when the stored value is
            // missing or is not a string, because of the as cast.
            get => Current != null && Current.Properties.TryGetValue(DeviceIdKey, out var id) ? id as string : null;
            set
            {
                // The setter needs a running application, because it writes to Current.Properties
                // without a null check.
                Current.Properties[DeviceIdKey] = value;
                // The save is started but not awaited, so the setter returns before the properties
                // are written.
                Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// The Android MainApplication sets this to the MainActivity that was most recently created
        /// or resumed.
        /// </summary>
        public static object ActivityContext { get; set; }
        public static bool IsInBackground { get; set; }
        /// <summary>
        /// OnSleep invokes this after setting IsInBackground, so handlers already see the app as
        /// backgrounded.
        /// </summary>
        public static Action AppBackgrounded { get; set; }
        public static bool IsLodingthroughNotifcation { get; set; }
        /// <summary>
        /// HandleNotificationOnForeground sets this for every request before the token lookup, so
        /// it holds even when no token matches the payload.
        /// </summary>
        public static bool IsLocationReuired { get; set; }
        /// <summary>
        /// True while an allowed password-reset request waits for device authentication;
        /// CallResetAuthentication clears it.
        /// </summary>
        public static bool IsRestPassword { get; set; }
        /// <summary>
        /// Set together with TokenResetMessage, only for an allowed password-reset request; the
        /// authentication callback reads both back.
        /// </summary>
        public static TokenModel TokenToReset { get; set; }
        public static string TokenResetMessage { get; set; }
        /// <summary>
        /// Payload of the last foreground request; CallAuthentication falls back to it when it is
        /// called with a blank payload.
        /// </summary>
        public static string TokenPayLoad { get; set; }
        public static string MessageText { get; set; }
        public static bool ShouldExpireUnlockedTokens { get; set; }

        public App()
        {
            // InitializeComponent runs before any service is resolved or page is built.
            InitializeComponent();
            // Must come before the Resolve calls below. On Android, MainApplication.OnCreate has
            // already registered the services, so this call returns early and the Android
            // overrides stay in place.
            RegisterDependencies();

            var themeService = FreshIOC.Container.Resolve<IThemeService>();
            // The theme is applied before the first page is resolved.
            themeService.ApplyTheme(themeService.CurrentTheme);

            var page = FreshPageModelResolver.ResolvePageModel<TokensPageModel>();
            // The tokens page becomes the navigation root; CallResetAuthentication depends on this
            // when it looks for TokensPageModel on RootPage.
            MainPage = new SeNavigationPage(page);
        }

        /// <summary>
        /// Registers the shared services once per process; later calls do nothing, so platform
        /// services registered over them stay in place.
        /// </summary>
        public static void RegisterDependencies()
        {
            if (_dependenciesRegistered)
            {
                return;
            }

            _dependenciesRegistered = true;
            var container = FreshIOC.Container;
            // Every service is a singleton, so App and the Android code resolve the same
            // instances, including those whose Context MainApplication sets.
            container.Register<IThemeService, ThemeService>().AsSingleton();
            container.Register<IAnalyticsService, AnalyticsService>().AsSingleton();
            container.Register<ITranslationService, TranslationService>().AsSingleton();
            container.Register<IPasscodeService, PasscodeService>().AsSingleton();
            container.Register<ISecureStorageService, SecureStorageService>().AsSingleton();
            container.Register<IDeviceInfoService, DeviceInfoService>().AsSingleton();
            container.Register<IWebServicesConfig, DefaultWebServicesConfig>().AsSingleton();
            container.Register<IHttpHandler, DefaultHttpClient>().AsSingleton();
            container.Register<IWebServices, WebServices>().AsSingleton();
            container.Register<ITokenService, TokenService>().AsSingleton();
            container.Register<ISupportService, SupportService>().AsSingleton();
            container.Register<ILegacyTokenMigrator, LegacyTokenMigrator>().AsSingleton();
        }

        protected override void OnStart()
        {
            IsInBackground = false;
        }

        protected override void OnSleep()
        {
            // Set before AppBackgrounded is invoked.
            IsInBackground = true;
            AppBackgrounded?.Invoke();
        }

        protected override void OnResume()
        {
            IsInBackground = false;
        }

        /// <summary>
        /// Keeps the push token and registers it with the server of every push token.
        /// </summary>
        public static async Task RegisterPushnotificationToken(string notificationToken)
        {
            var secureStorage = FreshIOC.Container.Resolve<ISecureStorageService>();
            // Stored first, so SendAnswer later sends the same value with every pending-request
            // query.
            await secureStorage.SetValue("NotificationToken", notificationToken);

            var tokenService = FreshIOC.Container.Resolve<ITokenService>();
            // Only push-enabled tokens are registered. Each secret is read again from secure
            // storage under the token's id and decrypted with Password.
            foreach (var token in (await tokenService.GetTokensAsync()).Where(t => t.IsPushEnabled))
            {
                var encrypted = await secureStorage.GetValue(token.TokenId.ToString());
                // A blank stored value skips decryption and leaves Token null, so the check below
                // skips that token.
                token.Token = string.IsNullOrWhiteSpace(encrypted) ? null : StringCipherHelper.Decrypt(encrypted, Password);
                if (string.IsNullOrWhiteSpace(token.Token))
                {
                    Log.Info("RegisterPushnotificationToken: failed to read the secret of a push token");
                    // A token whose secret cannot be read is skipped, and the remaining tokens
                    // still register.
                    continue;
                }

                await tokenService.RegisterPushNotificationToken(token, notificationToken);
            }
        }

        /// <summary>
        /// Shows a push request for one of the tokens and answers it. Allowing asks for device
        /// authentication first when required; a password-reset request goes, after
        /// authentication, to the reset flow.
        /// </summary>
        public static async Task HandleNotificationOnForeground(string payload, string message, bool isPasswordReset, bool bioRequired, bool locationRequired)
        {
            // Stored before the token lookup so that the authentication callback and
            // CallAuthentication can read them afterwards.
            TokenPayLoad = payload;
            MessageText = message;
            IsLocationReuired = locationRequired;

            var token = await FreshIOC.Container.Resolve<ITokenService>().GetTokenBasedOnPayload(payload);
            // If no token matches the payload, nothing is shown and nothing is sent.
            if (token == null)
            {
                Log.Info("HandleNotificationOnForeground: no token for the payload");
                return;
            }

            var translationService = FreshIOC.Container.Resolve<ITranslationService>();
            // The dialog's boolean result is taken as the user's choice: true allows the request.
            var allowed = await FreshIOC.Container.Resolve<IMessageDialogService>().Show(
                message,
                translationService.Translate("NotificationInAppAuthorizationTitle"),
                translationService.Translate("NotificationAccept"),
                translationService.Translate("NotificationDeny"));

            if (!allowed)
            {
                // Declining a normal request sends a deny to the server; declining a password
                // reset sends nothing.
                if (!isPasswordReset)
                {
                    await DenyToken(payload);
                }

                return;
            }

            IsRestPassword = isPasswordReset;
            if (isPasswordReset)
            {
                TokenToReset = token;
                TokenResetMessage = message;
            }

            // A normal request without the biometric requirement is accepted at once, and its
            // result dialog is shown.
            if (!isPasswordReset && !bioRequired)
            {
                await AcceptToken(payload, true, locationRequired);
                return;
            }

            // The credential screen reports through the activity result, which calls
            // CallAuthentication or CallResetAuthentication; a biometric prompt calls back here.
            FreshIOC.Container.Resolve<IAuthenticationService>().Authenticate(
                token.TokenId,
                () =>
                {
                    // IsRestPassword is read when the callback runs, not when Authenticate is
                    // called.
                    if (IsRestPassword)
                    {
                        CallResetAuthentication(TokenToReset, TokenResetMessage);
                    }
                    else
                    {
                        // Passes no progress dialog, so CallAuthentication has nothing to hide.
                        CallAuthentication(payload, message, null, locationRequired);
                    }
                },
                () => Log.Info("HandleNotificationOnForeground: device authentication failed"),
                false);
        }

        /// <summary>
        /// Accepts the pending request after device authentication succeeded. A blank payload
        /// means the pending one; the location requirement of the pending request always counts.
        /// The dialog, if any, is hidden when done.
        /// </summary>
        public static async void CallAuthentication(string payload, string message, IProgressDialog dialog, bool locationRequired)
        {
            try
            {
                Log.Info($"CallAuthentication {message}");
                // Example: with a blank payload and TokenPayLoad "p1", p1 is accepted; if
                // locationRequired is false and IsLocationReuired is true, location is still sent
                // as required.
                await AcceptToken(string.IsNullOrWhiteSpace(payload) ? TokenPayLoad : payload, true, locationRequired || IsLocationReuired);
            }
            finally
            {
                // Runs in finally, so the progress dialog closes even when the accept throws.
                dialog?.Hide();
            }
        }

        /// <summary>
        /// Starts the password reset of the token, on the tokens page's own row for it.
        /// </summary>
        public static void CallResetAuthentication(TokenModel token, string message)
        {
            // Cleared first, so the flag is reset even when the method returns early below.
            IsRestPassword = false;
            Log.Info($"CallResetAuthentication {message}");
            // Returns silently when the token is null, when the main page is not a NavigationPage,
            // or when its root is not the tokens page.
            if (token == null || !(Current?.MainPage is NavigationPage navigationPage) || !(navigationPage.RootPage.BindingContext is TokensPageModel tokensPageModel))
            {
                return;
            }

            // Falls back to the given token when TokenList is null or has no entry with that
            // TokenId.
            var item = tokensPageModel.TokenList?.FirstOrDefault(t => t.TokenId == token.TokenId) ?? token;
            tokensPageModel.ResetPasswordCommand.Execute(item);
        }

        /// <summary>
        /// Finds the token by payload, fetches its pending challenge and accepts it. With
        /// showResult the outcome is shown in a dialog.
        /// </summary>
        public static Task<AcceptResult> AcceptToken(string payload, bool showResult, bool locationRequired)
        {
            return AnswerPendingRequest(payload, true, showResult, locationRequired);
        }

        public static Task<AcceptResult> DenyToken(string payload)
        {
            // A deny shows no loading or result dialog, and never asks for location.
            return AnswerPendingRequest(payload, false, false, false);
        }

        private static async Task<AcceptResult> AnswerPendingRequest(string payload, bool accept, bool showResult, bool locationRequired)
        {
            // Starts as Failed, so an exception thrown in SendAnswer still yields Failed.
            var result = new AcceptResult(AcceptResultStatus.Failed);
            var translationService = FreshIOC.Container.Resolve<ITranslationService>();
            if (showResult)
            {
                UserDialogs.Instance.ShowLoading(translationService.Translate("NotificationAuthenticatingText"));
            }

            try
            {
                result = await SendAnswer(payload, accept, locationRequired);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so callers always get a result.
                Log.Error($"Answering the pending request failed, accept:{accept}", ex);
            }

            if (showResult)
            {
                UserDialogs.Instance.HideLoading();
                // TokenNotFound and Failed both fall through to the generic "something went wrong"
                // text.
                var text = result.Status == AcceptResultStatus.Success ? translationService.Translate("NotificationDoneText")
                    : result.Status == AcceptResultStatus.NoPendingAuthentication ? translationService.Translate("NotificationNoPendingAuthenticationMessage")
                    : result.Status == AcceptResultStatus.ConnectionError ? translationService.Translate("NotificationConnectionError")
                    : translationService.Translate("NotificationSomethingWentWrongText");
                await UserDialogs.Instance.AlertAsync(text, translationService.Translate("AuthenticatorText"), translationService.Translate("OkText"));
            }

            return result;
        }

        private static async Task<AcceptResult> SendAnswer(string payload, bool accept, bool locationRequired)
        {
            var tokenService = FreshIOC.Container.Resolve<ITokenService>();
            var webServices = FreshIOC.Container.Resolve<IWebServices>();

            // A blank payload skips the lookup and is reported as TokenNotFound.
            var token = string.IsNullOrWhiteSpace(payload) ? null : await tokenService.GetTokenBasedOnPayload(payload);
            if (token == null)
            {
                return new AcceptResult(AcceptResultStatus.TokenNotFound);
            }

            // A missing push token is sent as an empty string.
            var notificationToken = await FreshIOC.Container.Resolve<ISecureStorageService>().GetValue("NotificationToken") ?? "";
            // Computed once from the secret and period, then sent both with the pending query and
            // with the answer.
            var hashedSeed = tokenService.GetHashedSeed(token.Token, token.Period);
            var pending = await webServices.PostGetPendingResponseAsync(token.EnrolUrl, token.User, notificationToken, hashedSeed);
            // A null response or a non-success status counts as ConnectionError, here and again
            // after the answer is posted.
            if (pending == null || !pending.IsSuccessStatusCode)
            {
                return new AcceptResult(AcceptResultStatus.ConnectionError);
            }

            // A body that fails to parse, whose Result is not "OK", or that has no challenge means
            // nothing is waiting. pendingBody may be null when parsing fails, hence the
            // null-conditional below.
            if (!ApiResponseBodyParser.TryParse(await pending.Content.ReadAsStringAsync(), out var pendingBody)
                || pendingBody.Result != "OK"
                || string.IsNullOrWhiteSpace(pendingBody.Challenge))
            {
                return new AcceptResult(AcceptResultStatus.NoPendingAuthentication, pendingBody?.Message ?? "");
            }

            // Accepting sends a response computed from the secret, period and challenge, and
            // requires location if either the request or the token asks for it. Denying sends only
            // the challenge and the hashed seed.
            var response = accept
                ? await webServices.PostAcceptResponseAsync(token.EnrolUrl, token.User, pendingBody.Challenge,
                    tokenService.GetChallengeResponse(token.Token, token.Period, pendingBody.Challenge), hashedSeed, locationRequired || token.IsLocationRequired)
                : await webServices.PostDenyResponseAsync(token.EnrolUrl, token.User, pendingBody.Challenge, hashedSeed);
            if (response == null || !response.IsSuccessStatusCode)
            {
                return new AcceptResult(AcceptResultStatus.ConnectionError);
            }

            // A success status whose body is not "OK" is reported as Failed, carrying the server's
            // message.
            if (!ApiResponseBodyParser.TryParse(await response.Content.ReadAsStringAsync(), out var body) || body.Result != "OK")
            {
                return new AcceptResult(AcceptResultStatus.Failed, body?.Message ?? "");
            }

            return new AcceptResult(AcceptResultStatus.Success, body.Message ?? "");
        }
    }
}

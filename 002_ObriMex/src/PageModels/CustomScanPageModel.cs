/*
 * Turns a scanned QR string into a token and returns it past the add-token page.
 * OnScanFinishedAsync shows a loading overlay, pre-checks the string with QrResultParser and asks
 * the token service to build the token. The result status then picks the message: some statuses
 * close the page with false, others continue. A token that gets through can be registered for push
 * notifications using the device token kept in secure storage. NavigateBack then removes
 * AddTokenPageModel from the stack and pops with the token.
 */
using System.Threading.Tasks;
using ObriMex.Core;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.Models.Enums;
using ObriMex.Services;
using ObriMex.Theming;

namespace ObriMex.PageModels
{
    public class CustomScanPageModel : BasePageModel
    {
        private readonly ITokenService _tokenService;
        private readonly IPushNotificationPermissionService _pushNotificationPermissionService;
        private readonly ISecureStorageService _secureStorageService;
        private bool _customCodeEntry;

        public bool CustomCodeEntry
        {
            get => _customCodeEntry;
            set
            {
                _customCodeEntry = value;
                RaisePropertyChanged("CustomCodeEntry");
            }
        }

        public CustomScanPageModel(
            IAnalyticsService analyticsService,
            ITokenService tokenService,
            IPushNotificationPermissionService pushNotificationPermissionService,
            ISecureStorageService secureStorageService,
            ITranslationService translationService,
            IThemeService themeService) : base(analyticsService, translationService, themeService)
        {
            Log.Info("CustomScanPage Constructor");
            _tokenService = tokenService;
            _pushNotificationPermissionService = pushNotificationPermissionService;
            _secureStorageService = secureStorageService;
        }

        public async Task OnScanFinishedAsync(string scanResult)
        {
            LogAnalyticsEvent(AnalyticsEvents.QrCodeScanSuccess);
            ShowMessageLoadingOverlay(TranslationService.Translate("ScanScreenEnrollingMessage"));

            // parse and validate QRUri Data
            if (QrResultParser.TryParse(scanResult, out QrParseResult parseResult))
            {
                // On success the loading text gains the parsed Display value. The raw scanResult,
                // not parseResult, is what goes to the token service.
                ShowMessageLoadingOverlay(TranslationService.Translate("ScanScreenEnrollingMessage") + $" {parseResult.Display}");
            }
            else
            {
                Log.Error("OnScanFinishedAsync Failed to parse QRScanResult");
                await ShowMessageOverlayAsync(
                    TranslationService.Translate("ScanScreenFailedMessage"),
                    TranslationService.Translate("ScanScreenFailedTitle"),
                    TranslationService.Translate("OkText"),
                    "");
                // After a parse failure the scan page stays open once the user presses OK.
                return;
            }

            // generate soft token
            TokenCreationResult findResult = new TokenCreationResult();
            // If composing throws, findResult keeps the fresh result built above, and the overlay
            // is hidden both in the catch and again below.
            try
            {
                findResult = await _tokenService.ComposeSoftTokenFromQrAsync(scanResult);
            }
            catch (System.Exception e)
            {
                Log.Error("CustomScanPageModel could not create Token", e);
                HideMessageOverlay();
            }
            HideMessageOverlay();

            // LengthFailed and QrScanParsingFailed close the page with false after OK.
            // AutoEnrolFailed and SplitToken continue to the null check, and other statuses go
            // straight on.
            switch (findResult.Status)
            {
                case TokenResult.LengthFailed:
                    await ShowMessageOverlayAsync(
                        TranslationService.Translate("ScanScreenLengthErrorMessage"),
                        TranslationService.Translate("ScanScreenFailedTitle"),
                        TranslationService.Translate("OkText"),
                        "");
                    // Close pops with false, not with a token.
                    await Close();
                    return;
                case TokenResult.AutoEnrolFailed:
                    // failed to auto enrol but we got a valid token, ask if they want to continue?
                    string continueText = "";
                    // The continue prompt with its check code appears only for an existing token
                    // whose Token string has exactly 13 characters; otherwise nothing is shown and
                    // the flow goes on to the null check.
                    if (findResult.Token != null && findResult.Token.Token.Length == 13)
                    {
                        continueText = TranslationService.Translate("ScanScreenContinueMessage");
                        MessageOverlay.CheckCode = findResult.Token.CheckCode;
                        MessageOverlay.ShowCheckCode = true;
                        await ShowMessageOverlayAsync(
                            continueText,
                            TranslationService.Translate("ScanScreenAutoEnrolFailedErrorMessage"),
                            TranslationService.Translate("OkText"),
                            "");
                    }

                    break;
                case TokenResult.QrScanParsingFailed:
                    await ShowMessageOverlayAsync(
                        TranslationService.Translate("ScanScreenFailedMessage"),
                        TranslationService.Translate("AuthenticatorText"),
                        TranslationService.Translate("OkText"),
                        "");
                    await Close();
                    return;
                case TokenResult.SplitToken:
                    MessageOverlay.CheckCode = findResult.Token.CheckCode;
                    MessageOverlay.ShowCheckCode = true;
                    await ShowMessageOverlayAsync(
                        TranslationService.Translate("ScanScreenContinueMessage"),
                        TranslationService.Translate("AuthenticatorText"),
                        TranslationService.Translate("OkText"),
                        "");
                    break;
            }


            // Catches the fresh result left by an exception and any status that produced no token;
            // in that case the page stays open.
            if (findResult.Token == null)
            {
                Log.Error("CustomScanPageModel token is null");
                await ShowMessageOverlayAsync(
                    TranslationService.Translate("ScanScreenFailedMessage"),
                    TranslationService.Translate("ScanScreenFailedTitle"),
                    TranslationService.Translate("OkText"),
                    "");
                return;
            }

            // Before registration the overlay is hidden, the permission request runs, and a
            // loading message is shown.
            if (findResult.Token.IsPushEnabled)
            {
                HideMessageOverlay();
                _pushNotificationPermissionService.EnsurePermissionIsGranted();
                ShowMessageLoadingOverlay(TranslationService.Translate("RegisteringDeviceForPushNotifications"));
                try
                {
                    // A missing stored value becomes an empty string before registering.
                    var notificationToken = await _secureStorageService.GetValue("NotificationToken") ?? "";
                    await _tokenService.RegisterPushNotificationToken(findResult.Token, notificationToken);
                }
                catch (System.Exception e)
                {
                    // A registration failure is only logged; the token is still returned below.
                    Log.Error("RegisterPushNotificationToken failed", e);
                }
                HideMessageOverlay();
            }

            await NavigateBack(findResult.Token);
        }

        private async Task NavigateBack(object data = null)
        {
            try
            {
                // Removing AddTokenPageModel first means the pop lands on the page beneath it,
                // which receives the token. Any navigation exception is ignored.
                CoreMethods.RemoveFromNavigation<AddTokenPageModel>();
                await CoreMethods.PopPageModel(data);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pops this page with false as the returned data.
        /// </summary>
        public async Task Close()
        {
            await CoreMethods.PopPageModel(false);
        }
    }
}

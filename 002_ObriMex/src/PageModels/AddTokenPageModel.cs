/*
 * Lets the user add a token either by typing a user name and token string or by opening the QR
 * scan page. Manual entry is checked in order: both fields filled, then the token at least 13
 * characters. Only then does the token service compose the token, and its status decides whether
 * an overlay message is shown and whether the flow stops. A composed token is flagged as manually
 * created and handed back to the previous page through PopPageModel. Data that the scan page
 * returns here is forwarded the same way by ReverseInit.
 */
using System.Windows.Input;
using Acr.UserDialogs;
using ObriMex.Core;
using ObriMex.Models;
using ObriMex.Models.Enums;
using ObriMex.Services;
using ObriMex.Theming;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObriMex.PageModels
{
    public class AddTokenPageModel : BasePageModel
    {
        private readonly ITokenService _tokenService;
        private string _userText;
        private string _tokenText;

        public AddTokenPageModel(IAnalyticsService analyticsService, ITokenService tokenService, ITranslationService translationService, IThemeService themeService) : base(analyticsService, translationService, themeService)
        {
            Log.Info("AddTokenPage Constructor");
            _tokenService = tokenService;
        }

        /// <summary>
        /// Runs when a page above returns to this one. Null data means nothing came back, so this
        /// page stays open; any other value is passed on unchanged by popping this page as well.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            Log.Info("AddTokenPage Reverse");
            base.ReverseInit(returnedData);
            if (returnedData == null)
                return;
            await CoreMethods.PopPageModel(returnedData);
        }

        public string UserText
        {
            get => _userText;
            set
            {
                if (_userText == value)
                    return;
                _userText = value;
                RaisePropertyChanged(nameof(UserText));
            }
        }

        public string TokenText
        {
            get => _tokenText;
            set
            {
                if (_tokenText == value)
                    return;
                _tokenText = value;
                RaisePropertyChanged(nameof(TokenText));
            }
        }
        /// <summary>
        /// Each failed check shows its overlay and waits for the user's OK before returning,
        /// because ShowMessageOverlayAsync only completes when an overlay button is pressed.
        /// </summary>
        public ICommand AddTokenCommand => new Command(async () =>
        {
            LogAnalyticsEvent(AnalyticsEvents.AddManualTokenButtonTapped);
            if (string.IsNullOrWhiteSpace(UserText) || string.IsNullOrWhiteSpace(TokenText))
            {
                Log.Debug("AddTokenPageModel.AddTokenCommand User or Token is empty");
                await ShowMessageOverlayAsync(
                    TranslationService.Translate("AddTokenScreenValidationBothFieldsRequiredMessage"),
                    TranslationService.Translate("AddTokenScreenValidationBothFieldsRequiredTitle"),
                    TranslationService.Translate("OkText"),
                    "");
                return;
            }

            // Length is counted on the raw text after the blank check, so spaces count: a
            // 12-character entry stops here, while a 13-character one goes on to the service.
            if (TokenText.Length < 13)
            {
                await ShowMessageOverlayAsync(
                    TranslationService.Translate("AddTokenScreenValidationLengthTooShortMessage"),
                    TranslationService.Translate("AddTokenScreenValidationLengthTooShortTitle"),
                    TranslationService.Translate("OkText"),
                    "");
                return;
            }

            TokenCreationResult result = _tokenService.ComposeSoftTokenFromManual(UserText, TokenText);
            // Only LengthFailed stops the flow. SplitToken shows the check code with its message
            // and continues after OK; any other status goes straight to marking and returning the
            // token.
            switch (result.Status)
            {
                case TokenResult.LengthFailed:
                    await ShowMessageOverlayAsync(
                        TranslationService.Translate("AddTokenScreenValidationLengthIncorrectMessage"),
                        TranslationService.Translate("AddTokenScreenValidationLengthIncorrectTitle"),
                        TranslationService.Translate("OkText"),
                        "");
                    return;
                case TokenResult.SplitToken:
                    // CheckCode and ShowCheckCode must be set before showing, because
                    // ShowMessageOverlay leaves them alone and HideMessageOverlay clears them when
                    // the user presses OK.
                    MessageOverlay.CheckCode = result.Token.CheckCode;
                    MessageOverlay.ShowCheckCode = true;
                    await ShowMessageOverlayAsync(
                        TranslationService.Translate("AddTokenScreenValidationContinueMessage"),
                        TranslationService.Translate("AuthenticatorText"),
                        TranslationService.Translate("OkText"),
                        "");
                    break;
            }

            // mark the created token as manual and go back with it
            TokenModel softToken = result.Token;
            softToken.IsCreatedManually = true;
            await CoreMethods.PopPageModel(softToken);
        });


        public ICommand ScanQrCodeCommand => new Command(async () =>
        {
            LogAnalyticsEvent(AnalyticsEvents.ScanQrCodeButtonTapped);
            // Any exception from the permission calls or from navigation ends the command without
            // a message.
            try
            {
                // Checks the camera permission first and asks only when it is not already granted;
                // the check below uses whatever the request returned.
                var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (cameraStatus != PermissionStatus.Granted)
                {
                    cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                }

                if (cameraStatus == PermissionStatus.Granted)
                {
                    // The true argument becomes the scan page model's init data.
                    await CoreMethods.PushPageModel<CustomScanPageModel>(true);
                    return;
                }

                // Reached when the permission ends in any status other than granted.
                await UserDialogs.Instance.AlertAsync(TranslationService.Translate("LocationAndCameraPermission"), TranslationService.Translate("AlertText"), TranslationService.Translate("Ok"));
            }
            catch (System.Exception)
            {
            }
        });
    }
}

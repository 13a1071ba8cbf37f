/*
 * Drives the token list screen. On load it reads the stored tokens, decrypts each secret with
 * App.Password and computes a first passcode, then a background loop refreshes every token once a
 * second. Bound commands add, edit, delete, lock, unlock, copy and push-approve tokens. Unlocking
 * can be gated by the server's safe-location list before device authentication runs. Edits work
 * against a snapshot: EditCommand or PrepareEditMode copies TokenList into _oldTokenList, and the
 * save commands persist the remaining tokens and delete storage for snapshot entries that are
 * gone. Password reset runs a security-question round trip, then a popup bound to this model
 * collects and checks the new password.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using ObriMex.Core;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.Pages;
using ObriMex.Pages.PopUps;
using ObriMex.Services;
using ObriMex.Services.DeviceLocation;
using ObriMex.Services.Notifications;
using ObriMex.Theming;
using Xamarin.Essentials;
using Xamarin.Forms;
using IDeviceInfo = ObriMex.Services.IDeviceInfo;
using Location = ObriMex.Helpers.Location;

namespace ObriMex.PageModels
{
    /// <summary>
    /// TranslationService, CoreMethods, and the overlay and analytics helpers used throughout are
    /// not declared here; they come through BasePageModel. The constructor also passes the
    /// analytics, translation and theme services to BasePageModel.
    /// </summary>
    public class TokensPageModel : BasePageModel
    {
        #region Fields
        /// <summary>
        /// Injected services, each assigned once in the constructor. _themeService is also handed
        /// to the base class.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IPasscodeService _passcodeService;
        private readonly ITokenService _tokenService;
        private readonly ISupportService _supportService;
        private readonly IWebServices _webServices;
        private readonly IDeviceIdService _deviceIdService;
        private readonly ILegacyTokenMigrator _legacyTokenMigrator;
        private readonly IAuthenticationService _authenticationService;
        private readonly IThemeService _themeService;
        private readonly IPushNotificationPermissionService _pushNotificationPermissionService;
        /// <summary>
        /// Snapshot of TokenList taken by EditCommand or PrepareEditMode. EditCancelCommand
        /// restores from it, and the save commands compare it with TokenList by TokenId to find
        /// removed tokens. It stays null until one of those two runs, so cancel and save depend on
        /// a snapshot having been taken first.
        /// </summary>
        private List<TokenModel> _oldTokenList;
        /// <summary>
        /// Raised with EventArgs.Empty at the end of SaveCommand and SaveDeleteCommand, after
        /// storage has been updated. Each TokenModel's own OnSaved is raised earlier, once per
        /// token, during the same save.
        /// </summary>
        public EventHandler OnSaved;
        private ObservableCollection<TokenModel> _tokenList;
        private bool _isTokenListEmpty;
        private bool _isMenuVisible;
        private bool _isInEditMode;
        /// <summary>
        /// These start as empty TokenModel instances rather than null, so readers get an object
        /// before any token is chosen. CancelResetCommand and a successful reset put a fresh empty
        /// instance back into the password one.
        /// </summary>
        private TokenModel selectedToken = new TokenModel();
        private TokenModel selectedTokenforPasswrod = new TokenModel();
        /// <summary>
        /// Backing values for the reset-password popup. ResetPasswordCommand clears both before
        /// each reset, and CancelResetCommand clears them on cancel.
        /// </summary>
        private string newpassword = string.Empty;
        private string confirmPassword = string.Empty;
        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the injected services; no storage or network work happens until Init runs.
        /// </summary>
        public TokensPageModel(
            IAnalyticsService analyticsService,
            IDeviceManager deviceManager,
            ISecureStorageService secureStorageService,
            IPasscodeService passcodeService,
            ITokenService tokenService,
            ISupportService supportService,
            IWebServices webServices,
            IDeviceIdService deviceIdService,
            ILegacyTokenMigrator legacyTokenMigrator,
            ITranslationService translationService,
            IAuthenticationService authenticationService,
            IThemeService themeService,
            IPushNotificationPermissionService pushNotificationPermissionService)
            : base(analyticsService, translationService, themeService)
        {
            _deviceManager = deviceManager;
            _secureStorageService = secureStorageService;
            _passcodeService = passcodeService;
            _tokenService = tokenService;
            _supportService = supportService;
            _webServices = webServices;
            _deviceIdService = deviceIdService;
            _legacyTokenMigrator = legacyTokenMigrator;
            _authenticationService = authenticationService;
            _themeService = themeService;
            _pushNotificationPermissionService = pushNotificationPermissionService;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs when the page first opens. It loads the persisted tokens, restores each secret from
        /// secure storage, computes a passcode, drops tokens left without a secret, and appends
        /// legacy tokens from the migrator. It then starts the one-second ticker. Because the
        /// method is async void, callers cannot await it, so everything after the first await
        /// finishes after the call has returned.
        /// </summary>
        public override async void Init(object data)
        {
            Log.Info("TokensPage Init");

            // When protected data is not yet available, this waits a fixed two seconds once and
            // then continues, whether or not the data became available.
            if (!_deviceManager.IsProtectedDataAvailable)
            {
                Log.Info($"{nameof(TokensPageModel)}.{nameof(Init)}: Protected Data not available");

                // need to delay this is force the app to check again if protected data is available
                // i only need to use this in iOS but added it here so i only have to take this into account when developing the app

                await Task.Delay(2000);
            }

            // base.Init runs only after the optional delay, so base setup also waits when
            // protected data was unavailable.
            base.Init(data);

            var tokens = await _tokenService.GetTokensAsync();

            Log.Info($"{nameof(Init)} Number of Tokens in storage:{tokens?.Count}");

            foreach (var token in tokens)
            {
                // Each secret is stored under the string form of its TokenId. A missing or blank
                // value skips decryption and leaves the token with whatever Token value the token
                // service returned. If that value is blank, the RemoveAll below drops the token.
                var encryptedToken = await _secureStorageService.GetValue(token.TokenId.ToString());
                if (string.IsNullOrWhiteSpace(encryptedToken))
                {
                    Log.Info("Failed to read encrypted value for token");
                    continue;
                }

                // Decrypts with App.Password, the same key ReverseInit uses when storing a new
                // token; both must use that key for stored values to round-trip.
                token.Token = StringCipherHelper.Decrypt(encryptedToken, App.Password);
                SoftTokenBase32Helper.Base32Decode(token.Token);

                // GetCounter receives the token's own Period, so each token's counter follows its
                // own time step.
                var counter = _passcodeService.GetCounter(token.Period);
                var replaceToken = token.Token;
                // A 13-character secret is expanded with this device's id through
                // TokenService.EnlargeSecretToken before use. Any other length is treated as
                // Base32 and decoded directly. For example, a 13-character secret produces a seed
                // that takes the device id as input, while a 32-character secret goes straight to
                // Base32Decode with no device input.
                var seed = token.Token.Length == 13
                    ? TokenService.EnlargeSecretToken(ref replaceToken, out _, _deviceIdService.GetDeviceId())
                    : SoftTokenBase32Helper.Base32Decode(token.Token);

                // Storing the first passcode here lets the list show a code before the first tick
                // of UpdateTime.
                token.Passcode = _passcodeService.GeneratePasscode(seed, counter);
            }

            // Logs once for each token that still has a blank Token after the loop.
            foreach (var t in tokens.Where(t => string.IsNullOrWhiteSpace(t.Token)))
            {
                Log.Info("Failed to decrypt token");
            }

            // remove any tokens that failed to decrypt
            tokens.RemoveAll(t => string.IsNullOrWhiteSpace(t.Token));

            // Wrapping the filtered list in an ObservableCollection lets later Add and Remove
            // calls reach the bound view. Assigning through the property raises the change
            // notification.
            TokenList = new ObservableCollection<TokenModel>(tokens);

            // Migrated tokens go after the decrypted ones. Each takes the current count as its
            // Index, so with two stored tokens, two migrated ones get Index 2 and 3.
            var migrated = await _legacyTokenMigrator.Migrate();
            if (migrated)
            {
                foreach (var token in _legacyTokenMigrator.MigratedTokens)
                {
                    token.Index = TokenList.Count;
                    TokenList.Add(token);
                }
            }

            // Computed after migration, so a list that was empty before migration but gained
            // tokens from it is not shown as empty.
            IsTokenListEmpty = !TokenList.Any();

            // Starts the endless one-second refresh loop. Each call of Init starts one more such
            // loop.
            UpdateTime();

            if (!IsTokenListEmpty)
            {
                // Asks for push-notification permission only when at least one token has
                // IsPushEnabled set.
                if (TokenList.Any(t => t.IsPushEnabled))
                {
                    _pushNotificationPermissionService.EnsurePermissionIsGranted();
                }
            }

            // NotifyUserAbout is awaited, so its one-time alert is dismissed before
            // UpdateUserLocation starts its permission prompts. UpdateUserLocation itself is
            // started without await.
            await NotifyUserAbout();
            UpdateUserLocation();
        }

        /// <summary>
        /// Handles data returned when a page pushed from here closes. Null is logged and ignored.
        /// Anything else is cast to TokenModel, persisted, has its encrypted secret stored under
        /// its TokenId, and is merged into TokenList.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            Log.Info("TokensPage Reverse");

            base.ReverseInit(returnedData);

            if (returnedData == null)
            {
                Log.Debug($"{nameof(TokensPageModel)}.{nameof(ReverseInit)} returned data was null");
                return;
            }

            // The cast is unchecked, so returned data other than null must be a TokenModel or this
            // throws InvalidCastException.
            var token = (TokenModel)returnedData;

            // The record is saved before the encrypted secret, and both are written before the
            // in-memory list changes.
            await _tokenService.AddTokenAsync(token);

            // Encrypted with App.Password and stored under the TokenId string, the same key and
            // format Init reads back.
            var encryptedToken = StringCipherHelper.Encrypt(token.Token, App.Password);
            await _secureStorageService.SetValue(token.TokenId.ToString(), encryptedToken);

            // if we have saved a token which has the same information as an existing, remove the existing and save the new changes while retaining token order.
            token.Index = TokenList.Count;
            // A token counts as a duplicate when both EnrolUrl and User are non-blank and match
            // case-insensitively. Example: with indexes 0, 1 and 2 and a match on the entry at
            // Index 1, the new token takes Index 1. The old entry is removed and the new one is
            // appended to the end of the collection, still carrying Index 1. With no match it
            // keeps Index 3, the count before removal.
            var toRemove = TokenList.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t.EnrolUrl) &&
                                                         !string.IsNullOrWhiteSpace(t.User) &&
                                                         t.EnrolUrl.Equals(token.EnrolUrl,
                                                             StringComparison.InvariantCultureIgnoreCase) &&
                                                         t.User.Equals(token.User,
                                                             StringComparison.InvariantCultureIgnoreCase));
            if (toRemove != null)
            {
                token.Index = toRemove.Index;
                TokenList.Remove(toRemove);
            }

            TokenList.Add(token);

            IsTokenListEmpty = !TokenList.Any();
            // The first-time alert check runs here as well, so a user who has never seen it is
            // shown it after adding a token.
            await NotifyUserAbout();
        }

        /// <summary>
        /// Ensures camera and location permissions, then saves the device position under the
        /// secure-storage keys lat and long. It does nothing while App.IsLodingthroughNotifcation
        /// is set. Any exception is caught here, so callers never see a failure.
        /// </summary>
        public async Task UpdateUserLocation()
        {
            try
            {
                if (!App.IsLodingthroughNotifcation)
                {
                    PermissionStatus cameraStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
                    PermissionStatus locationAlwaysStatus =
                        await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();
                    PermissionStatus locationWhileInUseStatus =
                        await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                    // The post-notification permission service is resolved through
                    // DependencyService, and its check runs on every call before the camera and
                    // location status decide whether to prompt.
                    var notificationService = DependencyService.Get<IPostNotificationPermissionService>();
                    await notificationService.CheckAndRequestPermissions();
                    // Either location level is enough: LocationAlways or LocationWhenInUse being
                    // granted counts as permission.
                    var permGranted = locationAlwaysStatus == PermissionStatus.Granted ||
                                      locationWhileInUseStatus == PermissionStatus.Granted;
                    // A prompt happens when camera is missing or neither location level is
                    // granted. It then requests camera and LocationAlways and only re-reads
                    // LocationWhenInUse without requesting it, so permGranted reflects whatever
                    // state the Always request left behind.
                    if (cameraStatus != PermissionStatus.Granted || !permGranted)
                    {
                        Log.Info($"TokensPageModel.UpdateUserLocation: Requesting camera and location permission");
                        cameraStatus = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
                        locationAlwaysStatus =
                            await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationAlways>();
                        locationWhileInUseStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                        permGranted = locationAlwaysStatus == PermissionStatus.Granted ||
                                      locationWhileInUseStatus == PermissionStatus.Granted;
                    }

                    if (permGranted)
                    {
                        Log.Info($"TokensPageModel.UpdateUserLocation: Location permission already granted.");
                        // Falls back to the last known location when no current fix is returned.
                        // If both are null nothing is written, and the lat and long values saved
                        // earlier stay as they were.
                        var position = await Location.GetCurrentLocation();

                        if (position == null)
                        {
                            position = await Location.GetLastKnownLocation();
                        }

                        if (position != null)
                        {
                            // InvariantCulture keeps a dot as the decimal separator. On a device
                            // set to a comma-decimal culture, 19.43 is stored as "19.43" rather
                            // than "19,43", so readers can parse it the same way everywhere.
                            var lat = position.Latitude.ToString(CultureInfo.InvariantCulture);
                            var longi = position.Longitude.ToString(CultureInfo.InvariantCulture);
                            await _secureStorageService.SetValue("lat", lat);
                            await _secureStorageService.SetValue("long", longi);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shows the translated location-permission alert once. The useralert key holds null or
        /// "False" until the alert has been shown, and "true" afterwards. If anything throws, the
        /// flag is reset to "False" so the alert is tried again on the next call.
        /// </summary>
        public async Task NotifyUserAbout()
        {
            try
            {
                string flagvaue = await _secureStorageService.GetValue("useralert");
                // Only a missing value or exactly "False" triggers the alert; the stored "true",
                // or any other value, skips it.
                if (flagvaue == null || flagvaue == "False")
                {
                    // AlertAsync completes when the user dismisses the alert, so the flag is
                    // written only after the alert was seen.
                    await UserDialogs.Instance.AlertAsync(TranslationService.Translate("LcoationPemissionAlert"), null, null);
                    await _secureStorageService.SetValue("useralert", "true");
                }
            }
            catch (Exception ex)
            {
                await _secureStorageService.SetValue("useralert", "False");
            }
        }

        /// <summary>
        /// Refreshes every token that does not need unlocking, passing true as the third UpdateTime
        /// argument, whereas the background loop passes false. Each token has its own try, so one
        /// failure is logged and the rest still update. A null TokenList, as before Init sets it,
        /// returns at once.
        /// </summary>
        public void PasscodeDisplaySync()
        {
            if (TokenList == null)
            {
                return;
            }

            // Tokens with IsUnlockingRequired are skipped here, but the background loop in
            // UpdateTime still visits them.
            foreach (var token in TokenList.Where(t => !t.IsUnlockingRequired))
            {
                try
                {
                    token.UpdateTime(_passcodeService, _deviceIdService.GetDeviceId(), true);
                }
                catch (Exception e)
                {
                    Log.Error($"{nameof(TokensPageModel)}.{nameof(PasscodeDisplaySync)} failed", e);
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Assigning the same instance is ignored. Assigning a new collection, as the save commands
        /// do with a copy of the current one, raises PropertyChanged so the view rebinds.
        /// </summary>
        public ObservableCollection<TokenModel> TokenList
        {
            get => _tokenList;
            set
            {
                if (_tokenList == value)
                {
                    return;
                }

                _tokenList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Drives the empty-state view. It is set by hand after loads, adds and deletions rather
        /// than derived from TokenList, so code that changes the list must update it too.
        /// </summary>
        public bool IsTokenListEmpty
        {
            get => _isTokenListEmpty;
            set
            {
                if (_isTokenListEmpty == value)
                {
                    return;
                }

                _isTokenListEmpty = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Most menu and token commands set this false first, so choosing any action also closes
        /// the menu.
        /// </summary>
        public bool IsMenuVisible
        {
            get => _isMenuVisible;
            set
            {
                if (_isMenuVisible == value)
                {
                    return;
                }

                _isMenuVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Page-level edit flag. Each TokenModel has its own IsInEditMode as well, and the save
        /// commands reset that to false for every token.
        /// </summary>
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                if (_isInEditMode == value)
                {
                    return;
                }

                _isInEditMode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the guarded properties above, this property and the three below raise
        /// PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public TokenModel SelectedToken
        {
            get => selectedToken;

            set
            {
                selectedToken = value;

                RaisePropertyChanged(nameof(SelectedToken));
            }
        }

        /// <summary>
        /// The token whose password is being reset. ResetPasswordCommand sets it before opening the
        /// popup, and ResetReconfirmPasswordCommand reads it when submitting.
        /// </summary>
        public TokenModel SelectedTokenforPassword
        {
            get => selectedTokenforPasswrod;

            set
            {
                selectedTokenforPasswrod = value;

                RaisePropertyChanged(nameof(SelectedTokenforPassword));
            }
        }

        public string NewPassword
        {
            get => newpassword;
            set
            {
                newpassword = value;
                RaisePropertyChanged(nameof(NewPassword));
            }
        }

        public string ConfirmPassword
        {
            get => confirmPassword;
            set
            {
                confirmPassword = value;
                RaisePropertyChanged(nameof(ConfirmPassword));
            }
        }

        /// <summary>
        /// Holds the TokenId of the token whose authentication is in progress, and Guid.Empty
        /// otherwise. Every unlock path clears it in both its success and failure callbacks, and
        /// the two OnTokenUnLock commands clear it as well.
        /// </summary>
        public Guid TokenUnlockingId { get; set; }
        #endregion


        #region Commands

        // Command to edit cancel
        public ICommand EditCancelCommand
        {
            // Each read of a command property builds a new Command. A binding that reads once
            // keeps its instance, while code that calls Execute through the property gets a fresh
            // one each time.
            get
            {
                return new Command(() =>
                {
                    IsMenuVisible = false;
                    // The menu closes even outside edit mode. Only in edit mode is TokenList
                    // restored from the snapshot, discarding every in-memory change since
                    // EditCommand, including removals. The restored entries are the copies
                    // EditCommand made, not the original objects, so references held elsewhere to
                    // the old instances no longer appear in the list.
                    if (!IsInEditMode)
                    {
                        return;
                    }
                    LogAnalyticsEvent(AnalyticsEvents.CancelEditTokensButtonTapped);
                    TokenList = new ObservableCollection<TokenModel>(_oldTokenList);
                    IsInEditMode = false;
                    RaisePropertyChanged(nameof(IsInEditMode));
                });
            }
        }

        // Command to save edit cancel
        public ICommand SaveCommand
        {
            get
            {
                // Persists every token in the current list, then deletes from secure storage and
                // the token service every snapshot entry whose TokenId is no longer present.
                // Example: with a snapshot of A, B and C and a current list of A and C, A and C
                // are updated, and B's encrypted secret and record are deleted. It requires
                // _oldTokenList from EditCommand or PrepareEditMode.
                return new Command(async () =>
                {
                    LogAnalyticsEvent(AnalyticsEvents.SaveTokensButtonTapped);                                        
                    foreach (var token in TokenList)
                    {
                        // Each update is awaited in turn, and the token's own OnSaved fires right
                        // after its update, before the next token.
                        await _tokenService.UpdateTokenAsync(token);
                        token.OnSaved?.Invoke(this, EventArgs.Empty);
                    }

                    foreach (var oldToken in _oldTokenList)
                    {
                        // Deletion is matched by TokenId, so a token whose fields merely changed
                        // is updated, never deleted.
                        if (!TokenList.Any(t => t.TokenId == oldToken.TokenId))
                        {
                            // IsTokenListEmpty is recomputed only inside this branch, so it
                            // changes only when at least one token was actually removed.
                            IsTokenListEmpty = !TokenList.Any();
                            await _secureStorageService.DeleteKey(oldToken.TokenId.ToString());
                            await _tokenService.DeleteTokenAsync(oldToken.TokenId);
                        }
                    }

                    // When no tokens remain, stored themes are removed by calling RemoveThemes
                    // with an empty string.
                    if (IsTokenListEmpty)
                    {
                        await _themeService.RemoveThemes("");
                    }

                    foreach (var item in TokenList)
                    {
                        item.IsInEditMode = false;
                    }
                    // Every token leaves edit mode first. The page flag is toggled rather than
                    // set, so it ends false only if it was true when saving started. TokenList is
                    // then replaced by a copy so the bound list re-renders with the new state.
                    IsInEditMode = !IsInEditMode;
                    TokenList = new ObservableCollection<TokenModel>(TokenList);
                    OnSaved?.Invoke(this, EventArgs.Empty);

                });
            }
        }

        // Command to save deleted item
        public ICommand SaveDeleteCommand
        {
            get
            {
                // Same persistence and deletion steps as SaveCommand, but it leaves the page-level
                // IsInEditMode untouched. DeleteCommand runs it right after removing a token,
                // using the snapshot PrepareEditMode has just taken.
                return new Command(async () =>
                {
                    LogAnalyticsEvent(AnalyticsEvents.SaveTokensButtonTapped);
                    foreach (var token in TokenList)
                    {
                        await _tokenService.UpdateTokenAsync(token);
                        token.OnSaved?.Invoke(this, EventArgs.Empty);
                    }

                    foreach (var oldToken in _oldTokenList)
                    {
                        if (!TokenList.Any(t => t.TokenId == oldToken.TokenId))
                        {
                            IsTokenListEmpty = !TokenList.Any();
                            await _secureStorageService.DeleteKey(oldToken.TokenId.ToString());
                            await _tokenService.DeleteTokenAsync(oldToken.TokenId);
                        }
                    }

                    if (IsTokenListEmpty)
                    {
                        await _themeService.RemoveThemes("");
                    }

                    foreach (var item in TokenList)
                    {
                        item.IsInEditMode = false;
                    }
                    TokenList = new ObservableCollection<TokenModel>(TokenList);
                    OnSaved?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        // Command to delete token from list
        public ICommand DeleteCommand
        {
            get
            {
                return new Command(async (param) =>
                {
                    // The snapshot is taken before anything else, so the token removed below is
                    // still in _oldTokenList and the save step can find it by TokenId and delete
                    // its storage. A null parameter makes PrepareEditMode return without a
                    // snapshot, and the check below then ends the command.
                    PrepareEditMode(param);
                    LogAnalyticsEvent(AnalyticsEvents.DeleteTokenButtonTapped);
                    if (param == null)
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(DeleteCommand)} param was null");
                        return;
                    }

                    // Nothing is removed unless the user confirms; answering No leaves the list
                    // and storage unchanged.
                    var result = await ShowMessageOverlayAsync(TranslationService.Translate("TokensScreenMessage"),
                                                                TranslationService.Translate("TokensScreenTitle"),
                                                                TranslationService.Translate("YesText"),
                                                                TranslationService.Translate("NoText"));
                    if (!result)
                    {
                        return;
                    }

                    var item = (TokenModel)param;
                    TokenList.Remove(item);
                    // Command.Execute does not await the async save lambda, so this handler
                    // finishes before storage has been updated.
                    SaveDeleteCommand.Execute(null);
                });
            }
        }

        // Command to unlock biomatrtics
        public ICommand UnlockBiomatricsCommand
        {
            get
            {
                // Unlocks a token through device authentication without the server location check
                // that UnlockCommand performs. When IsBioMatricsAvailable is false it shows a
                // message and stops.
                return new Command(async (param) =>
                {
                    LogAnalyticsEvent(AnalyticsEvents.UnlockTokenButtonTapped);
                    if (param == null)
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(UnlockCommand)} param was null");
                        return;
                    }

                    if (!_authenticationService.IsBioMatricsAvailable)
                    {
                        LogAnalyticsEvent(AnalyticsEvents.LocalAuthenticationNotAvailable);
                        await ShowMessageOverlayAsync(TranslationService.Translate("DeviceLockingNotEnabledMessage"),
                            TranslationService.Translate("AuthenticatorText"), TranslationService.Translate("OkText"), "");
                        return;
                    }

                    var item = (TokenModel)param;
                    // TokenUnlockingId is set before Authenticate starts and reset to Guid.Empty
                    // in both callbacks, so it is non-empty only while a prompt is pending.
                    // Success sets IsUnlocked on the same instance that was passed in; failure
                    // only clears the id and logs.
                    TokenUnlockingId = item.TokenId;

                    _authenticationService.Authenticate(item.TokenId,
                        () =>
                        {
                            TokenUnlockingId = Guid.Empty;
                            item.IsUnlocked = true;
                            LogAnalyticsEvent(AnalyticsEvents.UnlockTokenSuccess);
                        },
                        () =>
                        {
                            TokenUnlockingId = Guid.Empty;
                            LogAnalyticsEvent(AnalyticsEvents.UnlockTokenFailed);
                        }
                    , true);
                });

            }
        }

        // Command to ulock TokenModel
        public ICommand UnlockCommand
        {
            get
            {
                // Unlocks a token in two phases. First comes a location gate built from the
                // organisation response for the token's EnrolUrl, then device authentication if
                // the gate allows it. A loading indicator is shown at the start, and each exit
                // path hides it.
                return new Command(async (param) =>
                {
                    // The loader appears before the null check, so even the null-parameter exit
                    // hides it.
                    UserDialogs.Instance.ShowLoading(null);

                    LogAnalyticsEvent(AnalyticsEvents.UnlockTokenButtonTapped);

                    if (param == null)
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(UnlockCommand)} param was null");
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                    // Checks IsLocalAuthAvailable, whereas UnlockBiomatricsCommand checks
                    // IsBioMatricsAvailable.
                    if (!_authenticationService.IsLocalAuthAvailable)
                    {
                        UserDialogs.Instance.HideLoading();
                        LogAnalyticsEvent(AnalyticsEvents.LocalAuthenticationNotAvailable);
                        await ShowMessageOverlayAsync(TranslationService.Translate("DeviceLockingNotEnabledMessage"),
                            TranslationService.Translate("AuthenticatorText"), TranslationService.Translate("OkText"), "");
                        return;
                    }

                    TokenModel item = (TokenModel)param;
                    // Starts true so that a server reply with no safe locations lets the unlock go
                    // ahead; the branches below overwrite it.
                    var canProceed = true;

                    try
                    {
                        var response = await _webServices.GetOrganizationResponseAsync(item.EnrolUrl);
                        if (response != null)
                        {
                            // The body is read as a JSON array of SafeLocationModel. An empty
                            // body, a null result or an empty array means no location rule
                            // applies.
                            var contents = await response.Content.ReadAsStringAsync();

                            // Check if server has sent true save region in payload
                            if (!string.IsNullOrEmpty(contents))
                            {
                                // The serve has sent payload contains safelocation token
                                var safeLocation = JsonConvert.DeserializeObject<List<SafeLocationModel>>(contents);
                                if (safeLocation != null && safeLocation.Any())
                                {
                                    UserDialogs.Instance.HideLoading();
                                    // Location permission is needed only when the server sent at
                                    // least one rule. LocationWhenInUse is checked and requested
                                    // once if missing, and the unlock stops with an alert if it is
                                    // still not granted.
                                    var Locationpermission =
                                        await Xamarin.Essentials.Permissions.CheckStatusAsync<
                                            Xamarin.Essentials.Permissions.LocationWhenInUse>();
                                    if (Locationpermission != PermissionStatus.Granted)
                                    {
                                        Locationpermission = await Xamarin.Essentials.Permissions
                                                .RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                                    }

                                    if (Locationpermission != PermissionStatus.Granted)
                                    {
                                        canProceed = false;
                                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                            TranslationService.Translate("LocationPermission"),
                                            TranslationService.Translate("LocationServiceAlert"),
                                            TranslationService.Translate("Ok"));
                                        return;
                                    }

                                    // The GPS check is resolved through DependencyService. With
                                    // GPS off, the unlock stops with the same alert text used for
                                    // a missing permission.
                                    if (DependencyService.Get<IDeviceLocationService>().isGpsAvailable())
                                    {
                                        var position =
                                            await Location.GetCurrentLocation();
                                        if (position == null)
                                        {
                                            position = await Location.GetLastKnownLocation();
                                        }

                                        if (position != null)
                                        {
                                            // The token may unlock when the device is inside any
                                            // one rule's Radius. Rules are tested only while no
                                            // match has been found, so the first match sticks.
                                            // Example: rule A with Radius 1 at 3.2 km fails, rule
                                            // B with Radius 5 at 2 km passes, and any later rule
                                            // is skipped.
                                            canProceed = false;
                                            foreach (var rules in safeLocation)
                                            {
                                                if (!canProceed)
                                                {
                                                    var rangeKMS = rules.Radius;
                                                    var distance = Xamarin.Essentials.Location.CalculateDistance(
                                                        new Xamarin.Essentials.Location(rules.Latitude, rules.Longitude),
                                                        new Xamarin.Essentials.Location(position.Latitude,
                                                            position.Longitude), DistanceUnits.Kilometers);
                                                    // The distance is computed in kilometres, so Radius
                                                    // is compared as kilometres. A device exactly on the
                                                    // boundary, where the distance equals Radius,
                                                    // passes.
                                                    if (distance <= rangeKMS)
                                                    {
                                                        canProceed = true;
                                                    }
                                                    else
                                                    {
                                                        canProceed = false;
                                                    }
                                                }
                                            }

                                            if (!canProceed)
                                            {
                                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                                    TranslationService.Translate("AlertText"),
                                                    TranslationService.Translate("LocationSafeRadius"),
                                                    TranslationService.Translate("Ok"));
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // With no current and no last known position, the
                                            // unlock is refused with the LocationNotAbleToGet
                                            // message.
                                            canProceed = false;
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                                TranslationService.Translate("AlertText"),
                                                TranslationService.Translate("LocationNotAbleToGet"),
                                                TranslationService.Translate("Ok"));
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        canProceed = false;
                                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                            TranslationService.Translate("LocationPermission"),
                                            TranslationService.Translate("LocationServiceAlert"),
                                            TranslationService.Translate("Ok"));
                                        return;
                                    }
                                }
                                else
                                {
                                    // No rules, whether the body deserialised to null or to an
                                    // empty list, lets the unlock proceed regardless of
                                    // IsLocationRequired.
                                    canProceed = true;
                                    UserDialogs.Instance.HideLoading();
                                }
                            }
                            else
                            {
                                canProceed = true;
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            // With no response, the decision falls back to the token's stored
                            // IsLocationRequired: a token that needs location is refused, others
                            // proceed.
                            UserDialogs.Instance.HideLoading();
                            canProceed = !item.IsLocationRequired;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in this phase, such as a network failure or JSON that does
                        // not fit the list shape, takes the same IsLocationRequired fallback.
                        canProceed = !item.IsLocationRequired;
                        UserDialogs.Instance.HideLoading();
                    }

                    try
                    {
                        UserDialogs.Instance.HideLoading();
                        // canProceed can be false here only through the IsLocationRequired
                        // fallback, because the location branches that refuse return after showing
                        // their own alert.
                        if (canProceed)
                        {
                            TokenUnlockingId = item.TokenId;

                            // Same callback pattern as the biometric path: both callbacks clear
                            // TokenUnlockingId, and only success marks the token unlocked.
                            _authenticationService.Authenticate(item.TokenId,
                                () =>
                                {
                                    TokenUnlockingId = Guid.Empty;
                                    item.IsUnlocked = true;
                                    LogAnalyticsEvent(AnalyticsEvents.UnlockTokenSuccess);
                                },
                                () =>
                                {
                                    TokenUnlockingId = Guid.Empty;
                                    LogAnalyticsEvent(AnalyticsEvents.UnlockTokenFailed);
                                }
                            , true);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                                                TranslationService.Translate("AlertText"),
                                                                TranslationService.Translate("LoginNotAllowed"),
                                                                TranslationService.Translate("Ok"));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // An exception while starting authentication shows the
                        // LoginNotAllowedCheckPhone message instead of LoginNotAllowed.
                        UserDialogs.Instance.HideLoading();
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                                                TranslationService.Translate("AlertText"),
                                                                TranslationService.Translate("LoginNotAllowedCheckPhone"),
                                                                TranslationService.Translate("Ok"));
                    }
                });
            }
        }

        // Command to lock TokenModel
        public ICommand LockCommand
        {
            get
            {
                // Locks by clearing IsUnlocked only; no authentication or storage call is
                // involved.
                return new Command(param =>
                {
                    LogAnalyticsEvent(AnalyticsEvents.LockTokenButtonTapped);
                    if (param == null)
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(LockCommand)} param was null");
                        return;
                    }
                    var item = (TokenModel)param;
                    item.IsUnlocked = false;
                });
            }
        }

        // Command to expire unlocked tokens
        public ICommand ExpireUnlockedTokensCommand
        {
            get
            {
                // Relocks every unlocked token at once. A null or empty list does nothing.
                return new Command(() =>
                {
                    if (TokenList == null || !TokenList.Any())
                    {
                        return;
                    }

                    foreach (var token in TokenList.Where(t => t.IsUnlocked))
                    {
                        token.IsUnlocked = false;
                    }
                });
            }
        }

        // Command to fire OnTokenUnLocked
        public ICommand OnTokenUnLockedCommand
        {
            get
            {
                // Takes an unlock result as a nullable Guid. It always clears TokenUnlockingId,
                // and a null id, or one not found in TokenList, leaves every token as it was.
                return new Command<Guid?>((tokenId) =>
                {
                    TokenUnlockingId = Guid.Empty;
                    if (tokenId == null)
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(OnTokenUnLockedCommand)} tokenId is null");
                        return;
                    }

                    // The null-conditional makes a null TokenList behave the same as an id that is
                    // not in the list.
                    var token = TokenList?.FirstOrDefault(t => t.TokenId == tokenId);
                    if (token != null)
                    {
                        token.IsUnlocked = true;
                        LogAnalyticsEvent(AnalyticsEvents.UnlockTokenSuccess);
                    }
                });
            }
        }

        // Command to fire OnTokenUnLockFailed
        public ICommand OnTokenUnLockFailedCommand
        {
            get
            {
                // Only clears the pending id and logs the failure.
                return new Command<Guid?>((tokenId) =>
                {
                    TokenUnlockingId = Guid.Empty;
                    LogAnalyticsEvent(AnalyticsEvents.UnlockTokenFailed);
                });
            }
        }

        // Command to add manual Token
        public ICommand AddManualTokenCommand
        {
            get
            {
                // Requests camera and LocationAlways when either is missing. It refreshes the
                // stored location only if LocationAlways ends up granted, and then opens
                // AddTokenPageModel whatever the permission outcome. Only an exception, not a
                // denial, shows the LocationAndCameraPermission alert.
                return new Command(async () =>
                {
                    IsMenuVisible = false;
                    LogAnalyticsEvent(AnalyticsEvents.AddTokenButtonTapped);
                    try
                    {
                        PermissionStatus cameraStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
                        PermissionStatus locationAlwaysStatus =
                            await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();
                        // Either permission being missing triggers the request, and both are then
                        // requested.
                        if (cameraStatus != PermissionStatus.Granted || locationAlwaysStatus != PermissionStatus.Granted)
                        {
                            cameraStatus = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
                            locationAlwaysStatus =
                                await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationAlways>();
                        }

                        if (locationAlwaysStatus == PermissionStatus.Granted)
                        {
                            // Started without await, so navigation below does not wait for the
                            // position to be saved.
                            UpdateUserLocation();
                        }

                        await CoreMethods.PushPageModel<AddTokenPageModel>();
                    }

                    catch (Exception e)
                    {
                        await UserDialogs.Instance.AlertAsync(TranslationService.Translate("LocationAndCameraPermission"), TranslationService.Translate("AlertText"), TranslationService.Translate("Ok"));
                    }
                });
            }
        }

        // Command to push
        public ICommand PushCommand
        {
            get
            {
                // Fetches pending authentication for the token from its EnrolUrl server and
                // answers the challenge. It posts the pending request with the stored
                // NotificationToken and the hashed seed, then requires HTTP 200 and a parseable
                // body whose Result is "OK". It saves any theme resources, then shows a plain
                // message, reports nothing pending, or computes and posts the challenge response.
                return new Command(async (param) =>
                {
                    IsMenuVisible = false;
                    LogAnalyticsEvent(AnalyticsEvents.PushTokenButtonTapped);
                    if (param == null)
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(PushCommand)} param was null");
                        return;
                    }

                    TokenModel token = null;
                    try
                    {
                        // A parameter that is not a TokenModel throws InvalidCastException here;
                        // it is logged and reported as a wrong token for push.
                        token = (TokenModel)param;
                    }
                    catch (Exception ex)
                    {
                        LogError(ex, new Dictionary<string, string> { { "Message", "Wrong token for push" } });
                        await ShowMessageOverlayAsync(TranslationService.Translate("TokensScreenWrongTokenForPushMessage"),
                            TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                        return;
                    }

                    if (token == null)
                    {
                        LogAnalyticsEvent(AnalyticsEvents.PushButtonFailed, new Dictionary<string, string> { { "Source", "TokensPageModel.PushCommand" }, { "Message", "Wrong token for push. Token is null" } });
                        await ShowMessageOverlayAsync(TranslationService.Translate("TokensScreenWrongTokenForPushMessage"),
                            TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                        return;
                    }

                    // This loading overlay is hidden by HideMessageOverlay at the end of the
                    // command on the success and exception paths.
                    ShowMessageLoadingOverlay(TranslationService.Translate("TokensScreenGettingPendingAuthenticationsMessage"),
                        TranslationService.Translate("AuthenticatorText"));

                    // A missing NotificationToken is sent as an empty string rather than null.
                    var notificationToken = await _secureStorageService.GetValue("NotificationToken") ?? "";
                    // The hashed seed is derived from the secret and Period. It goes with both the
                    // pending request and the accept request.
                    var hashedSeed = _tokenService.GetHashedSeed(token.Token, token.Period);
                    try
                    {
                        var response = await _webServices.PostGetPendingResponseAsync(token.EnrolUrl, token.User, notificationToken, hashedSeed);
                        // A null response and any status other than 200 are handled alike. The
                        // analytics entry records the status, or fixed text when there was no
                        // response.
                        if (response == null || response.StatusCode != HttpStatusCode.OK)
                        {
                            LogAnalyticsEvent(AnalyticsEvents.PushButtonFailed, new Dictionary<string, string>
                            {
                                { "Source", "TokensPageModel.PushCommand" }, {
                                    "Response", $"{response?.StatusCode.ToString() ?? "Failed to get server response"}"
                                }
                            });
                            await ShowMessageOverlayAsync(TranslationService.Translate("TokensScreenPushErrorMessage"),
                                TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                            return;
                        }

                        var pendingContent = await response.Content.ReadAsStringAsync();
                        // ApiResponseBodyParser.TryParse decides whether the body is usable; a
                        // false return ends the flow with the generic push error.
                        if (!ApiResponseBodyParser.TryParse(pendingContent, out var apiResponseBody))
                        {
                            LogAnalyticsEvent(AnalyticsEvents.PushButtonFailed,
                                new Dictionary<string, string> { { "Source", "TokensPageModel.PushCommand" }, { "Message", "Failed to parse pendingContent" } });
                            await ShowMessageOverlayAsync(TranslationService.Translate("TokensScreenPushErrorMessage"),
                                TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                            return;
                        }

                        // Any Result other than the exact string "OK" is reported as no pending
                        // authentication, not as an error.
                        if (apiResponseBody.Result != "OK")
                        {
                            LogAnalyticsEvent(AnalyticsEvents.PushButtonFailed,
                                new Dictionary<string, string> { { "Source", "TokensPageModel.PushCommand" }, { "Message", $"pendingResults: {apiResponseBody.Result}" } });
                            await ShowMessageOverlayAsync(TranslationService.Translate("TokensScreenNoPendingAuthenticationMessage"),
                                TranslationService.Translate("AuthenticatorText"), TranslationService.Translate("OkText"));
                            return;
                        }

                        var tasks = new List<Task>();
                        foreach (var resource in apiResponseBody.Resources)
                        {
                            // A resource is saved only when themeResource comes back non-null from
                            // ThemeParser. The saves run concurrently, all for the token's
                            // EnrolUrl.
                            ThemeParser.TryParse(resource, out var themeResource);
                            if (themeResource != null)
                            {
                                tasks.Add(_themeService.SaveResource(token.EnrolUrl, themeResource));
                            }
                        }

                        try
                        {
                            // Task.WhenAll waits for every save. With no theme resources it
                            // completes at once, and the theme for EnrolUrl is still loaded and
                            // applied. A cancelled save counts as success, other save failures are
                            // logged, and the push flow continues in every case.
                            await Task.WhenAll(tasks);
                            try
                            {
                                // A failure loading or applying the theme is logged separately, so
                                // it is not reported as a failed save.
                                var styleModel = await _themeService.LoadTheme(token.EnrolUrl);
                                _themeService.ApplyTheme(styleModel);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Failed to Apply theme for {token.EnrolUrl}", ex);
                            }
                        }
                        //Treat this as a success, can keep going even if the task got canceled
                        catch (TaskCanceledException)
                        { }
                        catch (OperationCanceledException)
                        { }
                        catch (Exception ex)
                        {
                            Log.Error("Failed to save resource files", ex);
                        }

                        // A Message without a Challenge is shown to the user as it is and ends the
                        // flow. No Challenge and no Message means nothing is pending.
                        if (string.IsNullOrWhiteSpace(apiResponseBody.Challenge) && !string.IsNullOrWhiteSpace(apiResponseBody.Message))
                        {
                            await ShowMessageOverlayAsync(apiResponseBody.Message, TranslationService.Translate("AuthenticatorText"),TranslationService.Translate("OkText"));
                            return;
                        }

                        if (string.IsNullOrWhiteSpace(apiResponseBody.Challenge))
                        {
                            await ShowMessageOverlayAsync(TranslationService.Translate("TokensScreenNoPendingAuthenticationMessage"),
                                TranslationService.Translate("AuthenticatorText"), TranslationService.Translate("OkText"));
                            return;
                        }

                        LogAnalyticsEvent(AnalyticsEvents.PushButtonChallengeReceived, new Dictionary<string, string> { { "Source", "TokensPageModel.PushCommand" } });
                        // Builds the waiting text. A message PendingAuthMessageParser can read
                        // becomes three lines: login message, user and company. Otherwise the raw
                        // Message has real and escaped line feeds and carriage returns turned into
                        // new lines, and tabs into " : ". Example: Login followed by a tab and
                        // Portal becomes Login : Portal. A null Message stays null.
                        var pushOverlayMessage = PendingAuthMessageParser.TryParse(apiResponseBody.Message, out var pendingAuthMessage)
                            ? $"{pendingAuthMessage.LoginMessage}{Environment.NewLine}{TranslationService.Translate("TokensScreenPendingUser")}: {pendingAuthMessage.User}{Environment.NewLine}{TranslationService.Translate("TokensScreenPendingCompany")}: {pendingAuthMessage.Company}"
                            : apiResponseBody.Message?
                                .Replace("\n", Environment.NewLine)
                                .Replace(@"\n", Environment.NewLine)
                                .Replace("\r", Environment.NewLine)
                                .Replace(@"\r", Environment.NewLine)
                                .Replace(@"\r\n", Environment.NewLine)
                                .Replace("\t", " : ")
                                .Replace(@"\t", " : ");
                        // The login details replace the earlier loading text, with an empty title,
                        // while the answer is being sent.
                        ShowMessageLoadingOverlay(pushOverlayMessage, "");
                        // The challenge response is computed locally from the secret, Period and
                        // Challenge, then posted along with IsLocationRequired. The result status
                        // is only logged, not shown.
                        var challengeResponse = _tokenService.GetChallengeResponse(token.Token, token.Period, apiResponseBody.Challenge);
                        var acceptResponse = await _webServices.PostAcceptResponseAsync(token.EnrolUrl, token.User, apiResponseBody.Challenge, challengeResponse, hashedSeed, token.IsLocationRequired);
                        LogAnalyticsEvent(AnalyticsEvents.PushButtonChallengeResponseCompleted,
                            new Dictionary<string, string>
                            {
                                    { "Source", "TokensPageModel.PushCommand" },
                                    { "Result", $"{acceptResponse.StatusCode}" }
                            });
                        // Keeps the overlay with the login details on screen for three seconds
                        // before hiding it.
                        await Task.Delay(3000);

                        HideMessageOverlay();
                    }
                    catch (Exception ex)
                    {
                        LogError(ex, new Dictionary<string, string> { { "Source", "TokensPageModel.PushCommand" } });
                        await ShowMessageOverlayAsync(TranslationService.Translate("TokensScreenPushErrorMessage"),
                            TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                    }

                    // Reached after the success path and the catch path; the early returns inside
                    // the try leave through their own message overlay instead.
                    HideMessageOverlay();
                });
            }
        }

        // Command to copy
        public ICommand CopyCommand
        {
            get
            {
                return new Command(param =>
                {
                    IsMenuVisible = false;
                    LogAnalyticsEvent(AnalyticsEvents.CopyTokenButtonTapped);
                    if (param == null)
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(CopyCommand)} param was null");
                        return;
                    }
                    var token = (TokenModel)param;
                    // Copies token.Passcode as it stands at the moment of the tap.
                    _deviceManager.CopyToClipboard(token.Passcode);
                });
            }
        }

        /// <summary>
        /// Command to edit the tokens
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                // Puts the chosen token and the page into edit mode and snapshots every token as a
                // new TokenModel with copied fields. The copies, not the originals, are what
                // EditCancelCommand restores and what the save commands compare TokenIds against.
                return new Command(param =>
                {
                    IsMenuVisible = false;
                    LogAnalyticsEvent(AnalyticsEvents.EditTokensButtonTapped);

                    // The pattern match rejects both null and any value that is not a TokenModel.
                    if (!(param is TokenModel token))
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(EditCommand)} param was null");
                        return;
                    }

                    token.IsInEditMode = true;
                    SelectedToken = token;
                    RaisePropertyChanged("SelectedToken");

                    IsInEditMode = true;
                    // A new list replaces any earlier snapshot, so only the state at the latest
                    // EditCommand or PrepareEditMode can be restored.
                    _oldTokenList = new List<TokenModel>();

                    foreach (var t in TokenList)
                    {
                        var oldToken =
                            new TokenModel
                            {
                                Period = t.Period,
                                Token = t.Token,
                                TokenId = t.TokenId,
                                EnrolUrl = t.EnrolUrl,
                                Passcode = t.Passcode,
                                Index = t.Index,
                                IsCreatedManually = t.IsCreatedManually,
                                IsPushEnabled = t.IsPushEnabled,
                                IsBothPushAndBio = t.IsBothPushAndBio,
                                User = t.User,
                                IsLocationRequired = t.IsLocationRequired,
                                Display = t.Display,
                                IsUnlockingRequired = t.IsUnlockingRequired,
                                IsUnlocked = t.IsUnlocked,
                            };
                        _oldTokenList.Add(oldToken);
                    }
                });
            }
        }

        /// <summary>
        /// Command to reset the password
        /// </summary>
        public ICommand ResetPasswordCommand
        {
            get
            {
                // Verifies the user through the organisation's security questions before opening
                // the ResetPassword popup. Each question is asked repeatedly until the server
                // confirms the answer, and cancelling any prompt ends the whole command. An empty
                // question list counts as verified; a failed request or an empty body shows an
                // error and opens nothing.
                return new Command(async param =>
                {

                    try
                    {
                        // Both password fields are cleared before any server call, so the popup
                        // always opens empty.
                        UserDialogs.Instance.ShowLoading(null);
                        NewPassword = string.Empty;
                        ConfirmPassword = string.Empty;
                        // Stays false unless the question step succeeds, and only true opens the
                        // popup.
                        var QuestionsValidated = false;
                        if (!(param is TokenModel tokenModel))
                        {
                            Log.Debug($"{nameof(TokensPageModel)}.{nameof(ResetPasswordCommand)} param was null");
                            return;
                        }                       

                        var hashedSeed = _tokenService.GetHashedSeed(tokenModel.Token, tokenModel.Period);
                        // The question request carries the hashed seed, the user and the current
                        // Passcode, the same values each answer check sends.
                        var questions = await _webServices.GetOrganizationQuestionWithSettingsAsync(tokenModel.EnrolUrl, hashedSeed, tokenModel.User, tokenModel.Passcode);
                        // Anything other than a non-null success response shows a generic error;
                        // QuestionsValidated stays false and no popup opens.
                        if (questions != null && questions.IsSuccessStatusCode)
                        {
                            var contents = await questions.Content.ReadAsStringAsync();

                            if (!string.IsNullOrEmpty(contents))
                            {
                               
                                // The body is read as a JSON list of SecretQuestionResponseModel.
                                // A null or empty list means no questions are set and counts as
                                // verified.
                                var questionsModel = JsonConvert.DeserializeObject<List<SecretQuestionResponseModel>>(contents);

                                if (questionsModel != null && questionsModel.Any())
                                {
                                    foreach (var question in questionsModel)
                                    {
                                        // Loops on each question until IsValidated is true. A
                                        // blank answer shows a message and asks again without
                                        // contacting the server.
                                        while (!question.IsValidated)
                                        {
                                            // A null question text is shown as an empty prompt.
                                            // Only OK continues; any other choice ends the
                                            // command.
                                            PromptResult result = await UserDialogs.Instance.PromptAsync(question.Question ?? "", "Security Question", "Verify", "Cancel", "Answer");
                                            if (result.Ok)
                                            {
                                                if (!string.IsNullOrWhiteSpace(result.Text))
                                                {
                                                    var payload = new SecretQuestionRequestModel
                                                    {
                                                        Answer = result.Text,
                                                        OrganizationQuestionSecretId = question.OrganizationQuestionSecretId
                                                    };
                                                    // Each answer is checked separately with the
                                                    // question's OrganizationQuestionSecretId and the
                                                    // same user, hashed seed and passcode as the
                                                    // question request. A failed request or an empty
                                                    // body leaves IsValidated false, so the same
                                                    // question is asked again without a message.
                                                    var verifyResponse = await _webServices.PostVerifyQuestionSecretAsync(tokenModel.EnrolUrl, payload, tokenModel.User, hashedSeed, tokenModel.Passcode);
                                                    if (verifyResponse != null && verifyResponse.IsSuccessStatusCode)
                                                    {
                                                        var response = await verifyResponse.Content.ReadAsStringAsync();

                                                        if (!string.IsNullOrEmpty(response))
                                                        {
                                                            // Convert.ToBoolean accepts True or False in any
                                                            // letter case with surrounding whitespace, so a body
                                                            // of "true" validates the question. Any other text
                                                            // throws FormatException and ends in the outer catch
                                                            // with the generic error.
                                                            question.IsValidated = Convert.ToBoolean(response);
                                                            if (!question.IsValidated)
                                                            {
                                                                // The loader is hidden while the message is up and
                                                                // shown again before the next prompt.
                                                                UserDialogs.Instance.HideLoading();
                                                                await ShowMessageOverlayAsync("Given answer is not correct.",
                                                                TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                                                                UserDialogs.Instance.ShowLoading(null);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    UserDialogs.Instance.HideLoading();
                                                    await ShowMessageOverlayAsync("Field must not be empty.",
                                                                TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                                                    UserDialogs.Instance.ShowLoading(null);
                                                }
                                            }
                                            else
                                            {
                                                // Cancelling returns through the finally, which
                                                // hides the loader. No popup opens, and the next run
                                                // fetches the questions again.
                                                return;
                                            }
                                        }
                                    }

                                    // Every while loop above exits only through validation or a
                                    // return, so reaching this line means each question was
                                    // confirmed; TrueForAll states that result.
                                    QuestionsValidated = questionsModel.TrueForAll(x => x.IsValidated == true);
                                }
                                else
                                {
                                    QuestionsValidated = true;
                                }
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                await ShowMessageOverlayAsync("Something went wrong.Please try again later.",
                                                                TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                                UserDialogs.Instance.ShowLoading(null);
                            }

                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await ShowMessageOverlayAsync("Something went wrong.Please try again later.",
                                               TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                            UserDialogs.Instance.ShowLoading(null);
                        }

                        if (QuestionsValidated)
                        {
                            SelectedTokenforPassword = tokenModel;
                            // The popup uses this model as its BindingContext, so it binds against
                            // this model's properties and commands.
                            await PopupNavigation.Instance.PushAsync(new ResetPassword { BindingContext = this }).ConfigureAwait(true);
                        }


                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.HideLoading();
                        await ShowMessageOverlayAsync("Something went wrong.Please try again later.",
                                                        TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                    }
                    finally
                    {
                        // The finally hides the loader on every exit, including the early returns
                        // for a non-token parameter or a cancelled prompt.
                        UserDialogs.Instance.HideLoading();
                    }
                });
            }
        }
        
        /// <summary>
        /// Command to reset the password
        /// </summary>
        public ICommand ResetReconfirmPasswordCommand
        {
            get
            {
                // Closes the popup, checks the entered passwords, and either reopens the popup
                // with a message or sends the reset request for SelectedTokenforPassword. Checks
                // run in this order: blank field, mismatch, then the policy in ValidatePassword.
                // Only a password that passes all three reaches the server.
                return new Command(async () =>
                {

                    try
                    {
                        // The popup is popped first, so every failed check below pushes a new
                        // ResetPassword popup with this model as context. The values already
                        // entered stay in NewPassword and ConfirmPassword.
                        await PopupNavigation.Instance.PopAsync(true);
                        var tokenModel = SelectedTokenforPassword;
                        #region Password Validation
                        bool isValidated = false;
                        var errorMessage = string.Empty;

                        // The same full policy text is shown for blank fields and for any policy
                        // failure.
                        var messageBuilder = @"Password should contain at least one lower case letter." +
                                            Environment.NewLine +
                                            @"Password should contain at least one upper case letter." +
                                            Environment.NewLine +
                                            @"Password should not be lesser than 8 characters." +
                                            Environment.NewLine +
                                            @"Password should contain at least one numeric value." +
                                            Environment.NewLine +
                                            @"Password should contain at least one special case character.";

                        // isValidated is still false here, so this check depends only on
                        // NewPassword or ConfirmPassword being blank.
                        if (!isValidated && (string.IsNullOrWhiteSpace(NewPassword) || string.IsNullOrWhiteSpace(ConfirmPassword)))
                        {
                            await ShowMessageOverlayAsync(messageBuilder,
                                                            TranslationService.Translate("Password Policy"),
                                                            TranslationService.Translate("OkText"));
                            HideMessageOverlay();
                            await PopupNavigation.Instance.PushAsync(new ResetPassword { BindingContext = this }).ConfigureAwait(true);
                            return;

                        }

                        // confirmPassword is the backing field of ConfirmPassword, so this
                        // compares the two bound inputs. On a mismatch the popup reopens, and
                        // because isValidated stays false nothing further happens.
                        if (!isValidated && NewPassword != confirmPassword)
                        {
                            await ShowMessageOverlayAsync("Passwords do not match!",
                                                            TranslationService.Translate("Password Policy"),
                                                            TranslationService.Translate("OkText"));
                            HideMessageOverlay();
                            await PopupNavigation.Instance.PushAsync(new ResetPassword { BindingContext = this }).ConfigureAwait(true);

                        }
                        else
                        {
                            // ValidatePassword is reached only when both fields are non-blank and
                            // equal, so its own empty and mismatch checks are not triggered from
                            // here.
                            isValidated = ValidatePassword(NewPassword, ConfirmPassword, out errorMessage);
                            if (!isValidated)
                            {
                                await ShowMessageOverlayAsync(messageBuilder,
                                                            TranslationService.Translate("Password Policy"),
                                                            TranslationService.Translate("OkText"));
                                HideMessageOverlay();
                                await PopupNavigation.Instance.PushAsync(new ResetPassword { BindingContext = this }).ConfigureAwait(true);
                                return;
                            }
                        }
                        #endregion

                        if (isValidated)
                        {
                            try
                            {
                                // Sends ConfirmPassword, which equals NewPassword at this point. A
                                // null response, a non-success status or an unparseable body each
                                // show the generic error. A Result other than "OK" shows the
                                // server's Message, and only "OK" shows success.
                                var resetResponse = await _tokenService.ResetNewPasswordRequest(tokenModel, ConfirmPassword);
                                if (resetResponse == null)
                                {
                                    await ShowMessageOverlayAsync("Something went wrong.Please try again later.",
                                                                    TranslationService.Translate("AlertText"),
                                                                    TranslationService.Translate("OkText"));
                                    return;
                                }

                                if (!resetResponse.IsSuccessStatusCode)
                                {
                                    await ShowMessageOverlayAsync("Something went wrong.Please try again later.",
                                                                    TranslationService.Translate("AlertText"),
                                                                    TranslationService.Translate("OkText"));
                                    return;
                                }
                                // The body is read only after a success status; a body the parser
                                // rejects falls through to the generic error below.
                                if (ApiResponseBodyParser.TryParse(await resetResponse?.Content?.ReadAsStringAsync(), out var apiResponseBody))
                                {
                                    if (apiResponseBody.Result != "OK")
                                    {
                                        await ShowMessageOverlayAsync(apiResponseBody.Message,
                                                                    TranslationService.Translate("AlertText"),
                                                                    TranslationService.Translate("OkText"));
                                        return;
                                    }
                                    await ShowMessageOverlayAsync("Password is updated successfully!",
                                                                    TranslationService.Translate("AlertText"),
                                                                    TranslationService.Translate("OkText"));
                                    // A fresh empty TokenModel replaces the reset token, the same
                                    // state CancelResetCommand leaves.
                                    SelectedTokenforPassword = new TokenModel();
                                    return;
                                }

                                await ShowMessageOverlayAsync("Something went wrong.Please try again later.",
                                                                TranslationService.Translate("AlertText"),
                                                                TranslationService.Translate("OkText"));

                            }
                            catch (Exception ex)
                            {
                                Log.Error("ResetPasswordRequest failed", ex);
                                await ShowMessageOverlayAsync("Something went wrong.Please try again later.",
                                                                TranslationService.Translate("AlertText"),
                                                                TranslationService.Translate("OkText"));
                                UserDialogs.Instance.HideLoading();
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                });
            }
        }

        /// <summary>
        /// Command to cancel the password reset
        /// </summary>
        public ICommand CancelResetCommand
        {
            get
            {
                // Clears both inputs and the selected token before closing the popup, so a later
                // reset starts blank.
                return new Command(async () =>
                {
                    NewPassword = string.Empty;
                    ConfirmPassword = string.Empty;
                    SelectedTokenforPassword = new TokenModel();
                    await PopupNavigation.Instance.PopAsync(true);
                    return;
                });
            }
        }


        /// <summary>
        /// Returns true only for equal, non-blank inputs that contain a lower-case letter, an
        /// upper-case letter, at least 8 characters, a digit and a symbol from the listed set.
        /// Checks run in that order, and the first failure's text goes into ErrorMessage. Example:
        /// Abcdefg1! passes, and abcdefg1! fails on the upper-case check.
        /// </summary>
        private bool ValidatePassword(string password, string confirmPassword, out string ErrorMessage)
        {
            var input = password;
            ErrorMessage = string.Empty;
            // Whitespace-only input counts as empty and throws instead of returning false.
            // ResetReconfirmPasswordCommand rejects blank fields before calling, so the throw is
            // not reached from there.
            if (string.IsNullOrWhiteSpace(input) || string.IsNullOrWhiteSpace(confirmPassword))
            {
                throw new Exception("Password should not be empty");
            }

            // Uses ordinal string equality, so case matters: Abc and abc do not match.
            if (input != confirmPassword)
            {
                ErrorMessage = "Password do not match ";
                return false;
            }

            var hasNumber = new Regex(@"[0-9]+");
            var hasUpperChar = new Regex(@"[A-Z]+");
            // The pattern matches any run of 8 characters within the input, so every input of at
            // least 8 characters passes, including ones longer than 20.
            var hasMiniMaxChars = new Regex(@".{8,20}");
            var hasLowerChar = new Regex(@"[a-z]+");
            // The class accepts ! @ # $ % ^ & * ( ) _ + = [ ] { } ; : < > | . / ? , and -, but not
            // ~, quotes, backticks, backslash or space. So Abcdefg1~ fails this check.
            var hasSymbols = new Regex(@"[!@#$%^&*()_+=\[{\]};:<>|./?,-]");

            // Checks stop at the first failure, so ErrorMessage names only one missing rule even
            // when several are unmet.
            if (!hasLowerChar.IsMatch(input))
            {
                ErrorMessage = "Password should contain at least one lower case letter.";
                return false;
            }
            else if (!hasUpperChar.IsMatch(input))
            {
                ErrorMessage = "Password should contain at least one upper case letter.";
                return false;
            }
            else if (!hasMiniMaxChars.IsMatch(input))
            {
                ErrorMessage = "Password should not be lesser than 8 characters.";
                return false;
            }
            else if (!hasNumber.IsMatch(input))
            {
                ErrorMessage = "Password should contain at least one numeric value.";
                return false;
            }

            else if (!hasSymbols.IsMatch(input))
            {
                ErrorMessage = "Password should contain at least one special case character.";
                return false;
            }
            else
            {
                return true;
            }


        }

        /// <summary>
        /// Command to view actions
        /// </summary>
        public ICommand ViewActionsCommand
        {
            get
            {
                // Builds a bottom action sheet whose entries depend on the token's state. A token
                // that needs unlocking and is still locked offers only UnSecure Code. Once
                // unlocked it offers Secure, Delete, View Details and Password Reset, plus Push
                // when push is enabled. A token that needs no unlocking offers Push if enabled,
                // Delete and View Details, and never Password Reset.
                return new Command(async param =>
                {
                    if (!(param is TokenModel token))
                    {
                        Log.Debug($"{nameof(TokensPageModel)}.{nameof(EditCommand)} param was null");
                        return;
                    }

                    var options = new List<ActionSheetOption>();

                    if (token.IsUnlockingRequired)
                    {
                        if (!token.IsUnlocked)
                        {
                            // Each option runs the matching command with the same param, so the
                            // command gets the same TokenModel instance that was tapped.
                            options.Add(new ActionSheetOption("UnSecure Code", () =>
                               {
                                   UnlockCommand.Execute(param);
                               }, "unsecure.png"));
                        }
                        else if (token.IsUnlocked && token.IsPushEnabled)
                        {
                            options.Add(new ActionSheetOption("Secure Code", () =>
                            {
                                LockCommand.Execute(param);
                            }, "secure.png"));

                            options.Add(new ActionSheetOption("Push Code", () =>
                            {
                                PushCommand.Execute(param);
                            }, "push.png"));

                            options.Add(new ActionSheetOption("Delete Code", () =>
                            {
                                DeleteCommand.Execute(param);
                            }, "delete.png"));

                            options.Add(new ActionSheetOption("View Details", () =>
                            {
                                EditCommand.Execute(param);
                            },"viewdetails.png"));

                            options.Add(new ActionSheetOption("Password Reset", () =>
                            {
                                ResetPasswordCommand.Execute(param);
                            }, "passwordreset.png"));
                        }
                        else
                        {
                            options.Add(new ActionSheetOption("Secure Code", () =>
                            {
                                LockCommand.Execute(param);
                            }, "secure.png"));

                            options.Add(new ActionSheetOption("Delete Code", () =>
                            {
                                DeleteCommand.Execute(param);
                            }, "delete.png"));

                            options.Add(new ActionSheetOption("View Details", () =>
                            {
                                EditCommand.Execute(param);
                            }, "viewdetails.png"));

                            options.Add(new ActionSheetOption("Password Reset", () =>
                            {
                                ResetPasswordCommand.Execute(param);
                            }, "passwordreset.png"));
                        }
                    }
                    else if (token.IsPushEnabled)
                    {
                        options.Add(new ActionSheetOption("Push Code", () =>
                        {
                            PushCommand.Execute(param);
                        }, "push.png"));

                        options.Add(new ActionSheetOption("Delete Code", () =>
                        {
                            DeleteCommand.Execute(param);
                        }, "delete.png"));

                        options.Add(new ActionSheetOption("View Details", () =>
                        {
                           EditCommand.Execute(param);
                        }, "viewdetails.png"));
                    }
                    else
                    {
                        options.Add(new ActionSheetOption("Delete Code", () =>
                        {
                            DeleteCommand.Execute(param);
                        }, "delete.png"));

                        options.Add(new ActionSheetOption("View Details", () =>
                        {
                           EditCommand.Execute(param);
                        }, "viewdetails.png"));
                    }

                    // The sheet always includes a Cancel option and uses the bottom-sheet style.
                    var config = new ActionSheetConfig
                    {
                        UseBottomSheet = true,
                        Cancel = new ActionSheetOption("Cancel"),
                        Options = options
                    };

                    // ActionSheet returns at once; the chosen option's action runs later and calls
                    // the command through Execute.
                    UserDialogs.Instance.ActionSheet(config);
                });
            }
        }



        /// <summary>
        /// Command to set the menu visibility
        /// </summary>
        public ICommand MenuCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Toggles the menu and logs MenuDisplayed only when it becomes visible.
                    IsMenuVisible = !IsMenuVisible;
                    if (IsMenuVisible)
                    {
                        LogAnalyticsEvent(AnalyticsEvents.MenuDisplayed);
                    }
                });
            }
        }

        /// <summary>
        /// Command to hide the menu 
        /// </summary>
        public ICommand HideMenuCommand
        {
            get
            {
                // Only hides the menu; unlike MenuCommand it never shows it.
                return new Command(() => { IsMenuVisible = false; });
            }
        }

        // Command to get help
        public ICommand GettingStartedCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsMenuVisible = false;
                    // This command and the About and Logs commands below close the menu before
                    // pushing their target page model.
                    await CoreMethods.PushPageModel<GettingStartedPageModel>();
                });
            }
        }

        // Command to goto help
        public ICommand HelpCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsMenuVisible = false;
                    // Opens the address stored under the UserGuideURL translation key, so the
                    // target can differ from one translation to another.
                    Device.OpenUri(new Uri(TranslationService.Translate("UserGuideURL")));
                });
            }
        }

        // Command to goto About page
        public ICommand AboutCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsMenuVisible = false;
                    await CoreMethods.PushPageModel<AboutPageModel>();
                });
            }
        }
        public ICommand NavigateToLogsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsMenuVisible = false;
                    await CoreMethods.PushPageModel<LogsPageModel>();
                });
            }
        }

        // Command to send error
        public ICommand SendErrorCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsMenuVisible = false;
                    // Asks for a description of the problem. Cancelling ends silently, and a blank
                    // description shows a validation message and sends nothing. Otherwise a
                    // loading overlay is shown while EmailLogAsync runs with the text, then
                    // replaced by a success or failure message.
                    var inputResult = await UserDialogs.Instance.PromptAsync(TranslationService.Translate("ErrorReportMessage"),
                        TranslationService.Translate("ErrorReportTitle"), TranslationService.Translate("ErrorReportSendButton"),
                        TranslationService.Translate("CancelText"), TranslationService.Translate("ErrorReportPlaceholderText"));

                    if (!inputResult.Ok)
                    {
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(inputResult.Text))
                    {
                        await ShowMessageOverlayAsync(TranslationService.Translate("ErrorReportDecriptionValidationMessage"),
                            TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                        return;
                    }

                    ShowMessageLoadingOverlay(TranslationService.Translate("ErrorReportGatheringMessage"),
                        "");
                    try
                    {
                        await _supportService.EmailLogAsync(inputResult.Text);

                        HideMessageOverlay();
                        await ShowMessageOverlayAsync(TranslationService.Translate("ErrorReportSuccessMessage"),
                            TranslationService.Translate("ThankYouText"), TranslationService.Translate("OkText"));
                    }
                    catch (Exception e)
                    {
                        HideMessageOverlay();
                        await ShowMessageOverlayAsync(TranslationService.Translate("ErrorReportFailedMessage"),
                        TranslationService.Translate("AlertText"), TranslationService.Translate("OkText"));
                    }
                });
            }
        }
        #endregion

        #region HelperMethods

        /// <summary>
        /// Re-reads each token's safe-location rules from its EnrolUrl, records in
        /// IsLocationRequired whether any exist, and saves each token through UpdateTokenAsync.
        /// UnlockCommand falls back on that stored flag when the server cannot be reached. If rules
        /// exist but permission or GPS is missing, it alerts and returns, which ends the whole pass
        /// before the current token and any later ones are saved. Exceptions are caught here.
        /// </summary>
        async Task UpdateTokensModelForLocationMatrix()
        {
            try
            {
                // A null or empty list does nothing.
                if (TokenList != null && TokenList.Any())
                {
                    foreach (var item in TokenList)
                    {
                        // A token with no response or an empty body keeps its current
                        // IsLocationRequired but is still saved below.
                        var response = await _webServices.GetOrganizationResponseAsync(item.EnrolUrl);
                        if (response != null)
                        {
                            var contents = await response.Content.ReadAsStringAsync();

                            if (!string.IsNullOrEmpty(contents))
                            {
                                var safeLocation = JsonConvert.DeserializeObject<List<SafeLocationModel>>(contents);
                                if (safeLocation != null && safeLocation.Any())
                                {
                                    // The flag is set before the permission checks, so it stays
                                    // true in memory even if the pass stops below.
                                    item.IsLocationRequired = true;
                                    var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                                    if (status != PermissionStatus.Granted)
                                        status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                                    if (status != PermissionStatus.Granted)
                                    {
                                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                       TranslationService.Translate("LocationPermission"),
                                       TranslationService.Translate("LocationServiceAlert"),
                                       TranslationService.Translate("Ok"));
                                        return;
                                    }
                                    else if (!DependencyService.Get<IDeviceLocationService>().isGpsAvailable())
                                    {
                                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                        TranslationService.Translate("LocationPermission"),
                                        TranslationService.Translate("LocationServiceAlert"),
                                          TranslationService.Translate("Ok"));
                                        return;
                                    }
                                }
                                else
                                {
                                    // A body that deserialises to null or to an empty list clears
                                    // the flag, so UnlockCommand's fallback then lets the token
                                    // proceed.
                                    item.IsLocationRequired = false;
                                }
                            }
                        }
                        // Saved once per token reached, whether or not the flag changed.
                        await _tokenService.UpdateTokenAsync(item);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Task to update token time as per the update time
        /// </summary>
        void UpdateTime()
        {
            // Starts a loop on a thread-pool thread that, once a second, calls
            // TokenModel.UpdateTime for every token with false as the third argument. The loop
            // never ends; a failing token is logged without stopping the others.
            Task.Run(async () =>
            {
                while (true)
                {
                    // The delay comes before the first tick, so the first refresh happens about a
                    // second after Init, which has already computed the starting passcodes.
                    await Task.Delay(1_000);

                    // A copy, so a token added or deleted meanwhile does not end the loop.
                    foreach (var token in TokenList.ToList())
                    {
                        try
                        {
                            token.UpdateTime(_passcodeService, _deviceIdService.GetDeviceId(), false);
                        }
                        catch (Exception e)
                        {
                            Log.Error(
                                $"{nameof(TokensPageModel)}.{nameof(UpdateTime)} Increasing the timer for token {token.User} failed", e);
                        }
                    }
                }
                //ReSharper disable once FunctionNeverReturns
            });
        }

        /// <summary>
        /// Takes the same kind of snapshot as EditCommand without setting any edit flags, so
        /// DeleteCommand's save step can compare against it. It also logs the
        /// EditTokensButtonTapped event. A parameter that is not a TokenModel returns before the
        /// snapshot, leaving any earlier _oldTokenList in place.
        /// </summary>
        void PrepareEditMode(object param)
        {
            LogAnalyticsEvent(AnalyticsEvents.EditTokensButtonTapped);

            if (!(param is TokenModel))
            {
                Log.Debug($"{nameof(TokensPageModel)}.{nameof(EditCommand)} param was null");
                return;
            }

            // Replaces any earlier snapshot, so the save that follows compares against the list as
            // it was just before this deletion.
            _oldTokenList = new List<TokenModel>();

            foreach (var t in TokenList)
            {
                var oldToken =
                    new TokenModel
                    {
                        Period = t.Period,
                        Token = t.Token,
                        TokenId = t.TokenId,
                        EnrolUrl = t.EnrolUrl,
                        Passcode = t.Passcode,
                        Index = t.Index,
                        IsCreatedManually = t.IsCreatedManually,
                        IsPushEnabled = t.IsPushEnabled,
                        IsBothPushAndBio = t.IsBothPushAndBio,
                        User = t.User,
                        Display = t.Display,
                        IsUnlockingRequired = t.IsUnlockingRequired,
                        IsUnlocked = t.IsUnlocked,
                    };
                _oldTokenList.Add(oldToken);
            }
        }
        #endregion
    }
}

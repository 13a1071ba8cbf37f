/*
 * Hosts the Xamarin.Forms app on Android and routes platform events into it. OnCreate registers
 * the plugins and log handlers and loads App. It then reads the extras of the launching intent and
 * passes a "default", "accept" or "deny" action to App's static handlers. Back presses and
 * credential-confirmation results go to TokensPage's view model when that page is the root of the
 * NavigationPage; confirmation results can also start sign-in or a token password reset. The
 * overflow menu icon is tinted with the theme's secondary color, which is applied again on every
 * ThemeUpdated message. When Google Play Services is available, OnCreate creates the notification
 * channel and starts the registration service.
 */
using System;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using FreshMvvm;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Interfaces;
using ObriMex.Core;
using ObriMex.Droid.Services;
using ObriMex.Pages;
using ObriMex.Services;
using ObriMex.Theming;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Android;

using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using Log = ObriMex.Core.Log;
using View = Android.Views.View;
using Plugin.CurrentActivity;


namespace ObriMex.Droid
{

    // Primary Activity
    [Activity(Label = "LorviLin", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = false, NoHistory = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        // Notification Channel ID
        public const string CHANNEL_ID = "push";

        // Back Button override
        public override void OnBackPressed()
        {
            // The cast assumes MainPage is a NavigationPage; any other root page type throws
            // InvalidCastException here.
            var mainPage = (NavigationPage)Xamarin.Forms.Application.Current.MainPage;

            // Edit mode is intercepted only while TokensPage is the root of the stack; on a pushed
            // page, back pops as usual.
            if (mainPage.CurrentPage == mainPage.RootPage)
                if (mainPage.CurrentPage is TokensPage tokensPage && tokensPage?.ViewModel?.IsInEditMode == true)
                {
                    // Returning consumes the press, so the first back press only leaves edit mode
                    // and a later one reaches the base handler.
                    tokensPage?.ViewModel?.EditCancelCommand?.Execute(null);
                    return;
                }

            // only call base.OnBackPressed when the page is not in edit mode. Otherwise, the program will exit.
            base.OnBackPressed();
        }

        // Process result of activity fired by notification tray
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // AuthenticationRequestId is handled as a token-unlock result and BioAuthenticationRequestId
            // as a sign-in or password-reset result; other codes go straight to the base class.
            if (requestCode == AuthenticationService.AuthenticationRequestId || requestCode == AuthenticationService.BioAuthenticationRequestId)
            {
                if (requestCode == AuthenticationService.BioAuthenticationRequestId)
                {
                    // After a confirmed sign-in, either normal authentication or the pending token
                    // password reset runs, never both; an unconfirmed one answers nothing.
                    if (resultCode != Result.Ok)
                    {
                        Log.Info("Device credential not confirmed", null);
                    }
                    else if (!App.IsRestPassword)
                    {
                        // With App.IsRestPassword false, a translated loading dialog is opened and
                        // passed to App.CallAuthentication along with empty strings for its first
                        // two arguments.
                        IProgressDialog dialog = UserDialogs.Instance.Loading(FreshIOC.Container.Resolve<ITranslationService>()?.Translate("SigningInText"));
                        App.CallAuthentication("", "", dialog, false);
                    }
                    else
                    {
                        // The token and message come from App statics; the data intent of the
                        // result is not read on this path.
                        App.CallResetAuthentication(App.TokenToReset, App.TokenResetMessage);
                    }
                }
                else
                {
                    // Uses the same cast and root-page check as OnBackPressed, so an unlock result
                    // that arrives while another page is on top is left to the base class.
                    NavigationPage mainPage = (NavigationPage)Xamarin.Forms.Application.Current.MainPage;

                    if (mainPage.CurrentPage == mainPage.RootPage)
                    {
                        if (mainPage.CurrentPage is TokensPage tokensPage)
                        {
                            if (resultCode == Result.Ok)
                            {
                                // Guid.Empty means no unlock is pending, so an OK result with no
                                // id does nothing. A non-OK result still fires the failure
                                // command, even with an empty id.
                                if ((tokensPage?.ViewModel?.TokenUnlockingId ?? Guid.Empty) != Guid.Empty)
                                {
                                    tokensPage?.ViewModel?.OnTokenUnLockedCommand?.Execute(tokensPage?.ViewModel?.TokenUnlockingId);
                                }
                            }
                            else
                            {
                                tokensPage?.ViewModel?.OnTokenUnLockFailedCommand?.Execute(tokensPage?.ViewModel?.TokenUnlockingId);
                            }
                        }
                    }
                }
            }

            // Runs for every request code, including the ones handled above.
            base.OnActivityResult(requestCode, resultCode, data);
        }

        // App Resume Lifecyle Event
        protected override void OnResume()
        {
            base.OnResume();
        }

        // Main App Initialization
        protected override void OnCreate(Bundle bundle)
        {
            // Set FormsAppCompatActivity Resources
            TabLayoutResource = Resource.Layout.Tabbar;
            // These layouts are assigned before base.OnCreate and LoadApplication so the Forms
            // renderers can inflate them.
            ToolbarResource = Resource.Layout.Toolbar;

            // Init Popup Renderer
            Popup.Init(this);
            // Registers this activity with CrossCurrentActivity for plugins that need the current
            // activity.
            CrossCurrentActivity.Current.Init(this, bundle);

            // Call Base Method
            base.OnCreate(bundle);

            // Init Xamarin Platforms
            Xamarin.Essentials.Platform.Init(this, bundle);
            // FLAG_SECURE blocks screenshots and blanks the window in the recent-apps preview.
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);

            // Init Xamarin.Forms
            if (!Forms.IsInitialized)
            {
                // The guard means a re-created activity skips initialising Forms and the tinted
                // image renderer a second time.
                Forms.Init(this, bundle);
                Plugin.CrossPlatformTintedImage.Android.TintedImageRenderer.Init();
            }

            // Init User Dialogs
            UserDialogs.Init(this);

            // Init Diagnostics handlers
            Log.AddHandler(new AppCenterErrorLogHandler());
            // Handlers are added before LoadApplication, so errors raised while App is constructed
            // already reach them.
            Log.AddHandler(new CrossSimpleErrorLogHandler());

            // Load Application
            LoadApplication(new App());

            // Check if originated from notification
            var lorvilin_result = Intent?.Extras?.GetString("lorvilin");
            // Notification extras are read after LoadApplication so App statics and handlers
            // exist. The notification's own payload comes first; a later push may have changed
            // the App statics.
            var tokenPayload = lorvilin_result ?? App.TokenPayLoad;

            // The "action" extra picks the App handler below; a missing value or any other value
            // loads the app without notification handling.
            var actionIntent = Intent?.Extras?.GetString("action");
            var message = Intent?.Extras?.GetString("message");
            var resetPasswordMessage = Intent?.Extras?.GetString("passwordreset");

            var locationRequired = Intent?.Extras?.GetString("requiredLocation");
            string bioAuthenticationRequired;
            bool? isBioAuthRequired = null;

            if (!string.IsNullOrWhiteSpace(locationRequired))
            {
                var val = Convert.ToBoolean(locationRequired);
            }

            // Convert.ToBoolean accepts only "True" or "False", ignoring case and surrounding
            // spaces; other text throws FormatException, which ends OnCreate at this point.
            if (!string.IsNullOrWhiteSpace(bioAuthenticationRequired = Intent?.Extras?.GetString("requiredBioAuth")))
            {
                isBioAuthRequired = Convert.ToBoolean(bioAuthenticationRequired);
            }

            if (actionIntent == "default")
            {
                App.IsLodingthroughNotifcation = true;
                // Short-circuiting keeps a missing or blank "passwordreset" extra false without
                // calling Convert.
                var isPasswordResetMessage = !string.IsNullOrWhiteSpace(resetPasswordMessage) && System.Convert.ToBoolean(resetPasswordMessage);
                // A missing "message" extra falls back to App.MessageText and a missing
                // "requiredBioAuth" extra counts as false. The location flag always comes from
                // App.IsLocationReuired, not from the intent.
                App.HandleNotificationOnForeground(tokenPayload, message ?? App.MessageText, isPasswordResetMessage, isBioAuthRequired ?? false, App.IsLocationReuired);
            }

            if (actionIntent == "accept")
            {
                // Accept and deny use the same payload fallback as the default action: the
                // intent's own payload first, then App.TokenPayLoad.
                App.AcceptToken(tokenPayload, false, App.IsLocationReuired);
            }

            if (actionIntent == "deny")
            {
                App.DenyToken(tokenPayload);
            }

            // Subscibe to theme changes
            MessagingCenter.Subscribe<IThemeService>(this, "ThemeUpdated", sender =>
            {
                // Exceptions from tinting are swallowed, so an unexpected view tree cannot break
                // theme switching.
                try
                {
                    // The message may arrive off the UI thread, and views may only be touched on
                    // it, so the tint is posted there.
                    RunOnUiThread(new Action(() =>
                    {
                        SetOverflowButtonColor(this, null);
                    }));
                }
                catch { }

            });

            try
            {
                // Initial tint; if the overflow icon is not in the view tree yet,
                // SetOverflowButtonColor returns without change.
                SetOverflowButtonColor(this, null);
            }
            catch { }

            if (!IsPlayServicesAvailable())
            {
                // Without Play Services, no channel is created and push registration is skipped.
                return;
            }

            CreateNotificationChannel();
            // Registration starts only after the channel exists and uses the application context
            // rather than the activity.
            WakefulIntentService.SendWakefulWork(Android.App.Application.Context, typeof(RegistrationIntentService));
        }

        // Application Helper Methods
        private static View FindView(View view, string contentDescription)
        {
            // Searches depth-first in child order and returns the first match. ViewGroups are
            // descended into but never matched themselves, and the result is null when nothing
            // matches.
            if (view is ViewGroup viewGroup)
            {
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    if (!(viewGroup.GetChildAt(i) is ViewGroup) && viewGroup.GetChildAt(i).ContentDescription == contentDescription)
                    {
                        return viewGroup.GetChildAt(i);
                    }

                    View v = FindView(viewGroup.GetChildAt(i), contentDescription);

                    if (v != null)
                    {
                        return v;
                    }
                }
            }

            return null;
        }

        // Setting the overflow menu color
        private void SetOverflowButtonColor(Activity activity, Android.Graphics.PorterDuffColorFilter colorFilter)
        {
            // The AppCompat overflow button carries this string as its content description, which
            // is how it is found in the decor view.
            string descriptionbadge = activity.GetString(Resource.String.abc_action_menu_overflow_description);
            var imageView = FindView(activity.Window.DecorView, descriptionbadge) as ImageView;

            if (imageView == null)
            {
                return;
            }

            // The color is read from ThemeStore at call time, so each ThemeUpdated call picks up
            // the new SecondaryColor hex value.
            var androidColor = Xamarin.Forms.Color.FromHex(ThemeStore.CurrentTheme.SecondaryColor).ToAndroid();
            imageView.SetColorFilter(androidColor);
        }

        // Permissions Callback
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Results are forwarded to both Essentials and PermissionsHandler so that requests
            // made through either one complete. The base class runs last.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // GooglePlay Availability declaration
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                // A user-resolvable error returns false and leaves the activity open; any other
                // failure finishes the activity before returning false.
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    GoogleApiAvailability.Instance.GetErrorString(resultCode);
                else
                {
                    Log.Debug("Sorry, this device is not supported", null);
                    Finish();
                }
                return false;
            }
            else
            {
                Log.Debug("Google Play Services is available.", null);
                return true;
            }
        }

        // Create notification channel for app-wide access
        private void CreateNotificationChannel()
        {
            // Notification channels exist only from Android 8.0 (API 26), so earlier versions
            // return before NotificationChannel is constructed.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }
            // CHANNEL_ID also serves as the user-visible name. Creating a channel whose ID already
            // exists does nothing, so calling this on every OnCreate is harmless.
            var channel = new NotificationChannel(CHANNEL_ID, CHANNEL_ID, NotificationImportance.Default)
            {
                Description = "TalveLio Channel"
            };
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        // App starts, check permissions
        protected override void OnStart()
        {
            base.OnStart();
            // The POST_NOTIFICATIONS runtime permission exists from API 33. The request uses code
            // 0, and its answer arrives in OnRequestPermissionsResult.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                var permissions = new[] { Android.Manifest.Permission.PostNotifications };

                if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
                {
                    RequestPermissions(permissions, 0);
                }
            }
        }
    }
}

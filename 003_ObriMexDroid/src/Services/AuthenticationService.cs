/*
 * Chooses how to ask the user to authenticate, based on Android version and fingerprint support.
 * The options are a device-credential screen started for an activity result, a fingerprint dialog
 * fragment before Android P, or the system BiometricPrompt from P on. The Context property must
 * hold an Activity for these paths, and Authenticate fills it from App.ActivityContext when it is
 * null. Credential results return to the activity under the request ids, not through the
 * callbacks. The fingerprint dialog and BiometricPrompt report through onSuccess and onFailure,
 * wired via the listener and callback classes below.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Biometrics;
using Android.OS;
using Android.Security;
using AndroidX.AppCompat.App;
using ObriMex.Droid.Views;
using ObriMex.Services;
using System;
using Xamarin.Forms;

namespace ObriMex.Droid.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Request codes for the credential screen. AuthenticationRequestId is used on the oldest
        /// path and whenever isUnlocking is true, BioAuthenticationRequestId otherwise, so the
        /// activity result can tell the two cases apart.
        /// </summary>
        public const int AuthenticationRequestId = 456;
        public const int BioAuthenticationRequestId = 654;

        /// <summary>
        /// Resolved from the FreshMvvm container on first use, not when the class loads.
        /// </summary>
        private static readonly Lazy<ITranslationService> TranslationService = new Lazy<ITranslationService>(() => FreshMvvm.FreshIOC.Container.Resolve<ITranslationService>());
        public object Context { get; set; }

        public bool IsLocalAuthAvailable
        {
            get
            {
                try
                {
                    // Any failure here, such as a null or non-Context value in Context, yields
                    // false instead of throwing.
                    KeyguardManager keyguardManager = (KeyguardManager)((Context)Context).GetSystemService(Android.Content.Context.KeyguardService);
                    return keyguardManager.IsKeyguardSecure;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsBioMatricsAvailable
        {
            get
            {
                try
                {
                    Context context = (Context)Context;
                    // Before P, the check uses the hardware and enrolled-fingerprint tests. From P
                    // on, all BiometricPrompt conditions must hold, matching the branch
                    // Authenticate takes for the same version.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.P)
                    {
                        if (BiometricAuthUtils.IsHardwareSupported(context) && BiometricAuthUtils.IsFingerprintAvailable(context))
                            return true;

                        return false;
                    }
                    else
                    {
                        if (BiometricAuthUtils.IsSdkVersionSupported && BiometricAuthUtils.IsPermissionGranted(context) &&
                                    BiometricAuthUtils.IsFingerprintAvailable(context) && BiometricAuthUtils.IsBiometricPromptEnabled)
                            return true;

                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        public void Authenticate(Guid tokenId, Action onSuccess, Action onFailure, bool isUnlocking = true)
        {
            if (Context == null)
            {
                Context = App.ActivityContext;
            }

            // onFailure runs here when no secure lock screen is set, and execution then continues
            // into the branches below.
            if (!IsLocalAuthAvailable && onFailure != null)
            {
                onFailure();
            }

            Context context = (Context)Context;

            // On Lollipop MR1 (API 22) and lower, or without fingerprint hardware, only the device
            // credential screen is offered; when no secure lock screen exists, nothing is started.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.LollipopMr1 || BiometricAuthUtils.IsHardwareSupported(context) == false)
            {
                KeyguardManager keyguardManager = (KeyguardManager)context.GetSystemService(Android.Content.Context.KeyguardService);
                if (keyguardManager.IsKeyguardSecure)
                {
                    // On this path the credential screen is always started with
                    // AuthenticationRequestId, regardless of isUnlocking.
                    Intent authIntent = keyguardManager.CreateConfirmDeviceCredentialIntent(TranslationService.Value.Translate("PleaseAuthenticateToProceed"), "");

                    ((Activity)context)?.StartActivityForResult(authIntent, AuthenticationRequestId);
                }
            }
            else
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.P)
                {
                    if (BiometricAuthUtils.IsHardwareSupported(context) && BiometricAuthUtils.IsFingerprintAvailable(context))
                    {
                        // Context is cast to AppCompatActivity so the dialog fragment can use its
                        // SupportFragmentManager. Show is posted to the UI thread, where fragment
                        // transactions have to run.
                        var activity = (AppCompatActivity)Context;
                        var fingerprintPrompt = new FingerprintDialogFragment(onSuccess, onFailure);
                        activity?.RunOnUiThread(() =>
                        {
                            fingerprintPrompt.Show(activity.SupportFragmentManager, "FingerprintDialogFragment");
                        });
                    }
                    else
                    {
                        // Without an enrolled fingerprint, the credential screen is the fallback,
                        // with the request id chosen by isUnlocking.
                        KeyguardManager keyguardManager = (KeyguardManager)context.GetSystemService(Android.Content.Context.KeyguardService);
                        if (keyguardManager.IsKeyguardSecure)
                        {
                            Intent authIntent = keyguardManager.CreateConfirmDeviceCredentialIntent(TranslationService.Value.Translate("PleaseAuthenticateToProceed"), "");

                            ((Activity)context)?.StartActivityForResult(authIntent,
                                        isUnlocking ? AuthenticationRequestId : BioAuthenticationRequestId);
                        }
                    }
                }
                else
                {
                    if (BiometricAuthUtils.IsSdkVersionSupported && BiometricAuthUtils.IsPermissionGranted(context) &&
                        BiometricAuthUtils.IsFingerprintAvailable(context) && BiometricAuthUtils.IsBiometricPromptEnabled)
                    {
                        // The negative button is wired to onFailure, so cancelling reports the
                        // same way as a failed attempt. MainExecutor delivers both the button
                        // click and the authentication callbacks on the main thread.
                        BiometricPrompt prompt = new BiometricPrompt.Builder(context)
                            .SetNegativeButton(TranslationService.Value.Translate("CancelText"), context.MainExecutor,
                             new SeDialogInterfaceOnClickListener(onFailure))
                            .SetTitle(TranslationService.Value.Translate("LorviLinText"))
                            .SetSubtitle(TranslationService.Value.Translate("PleaseAuthenticateToProceed"))
                            .Build();

                        // A new signal is made for each call and kept only locally, so after this
                        // method returns only the user or the system ends the prompt.
                        var cancellationSignal = new CancellationSignal();

                        prompt.Authenticate(cancellationSignal, context.MainExecutor, new BiometricAuthenticationCallback(onSuccess, onFailure));
                    }
                    else
                    {
                        // If any BiometricPrompt condition fails, the credential screen is used
                        // instead, with the request id chosen by isUnlocking.
                        KeyguardManager keyguardManager = (KeyguardManager)context.GetSystemService(Android.Content.Context.KeyguardService);
                        if (keyguardManager.IsKeyguardSecure)
                        {
                            Intent authIntent = keyguardManager.CreateConfirmDeviceCredentialIntent(TranslationService.Value.Translate("PleaseAuthenticateToProceed"), "");

                            ((Activity)context)?.StartActivityForResult(authIntent,
                                        isUnlocking ? AuthenticationRequestId : BioAuthenticationRequestId);
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Adapts a .NET Action to Android's dialog click listener. The dialog and which arguments are
    /// ignored, so the action runs for any click.
    /// </summary>
    public class SeDialogInterfaceOnClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
    {
        readonly Action _onClicked;

        public SeDialogInterfaceOnClickListener(Action onClicked)
        {
            _onClicked = onClicked;
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            _onClicked?.Invoke();
        }
    }

    /// <summary>
    /// Forwards BiometricPrompt outcomes to the actions passed in by Authenticate. onFailure is
    /// shared by failed attempts and errors, so a caller receives no signal to tell them apart.
    /// </summary>
    public class BiometricAuthenticationCallback : BiometricPrompt.AuthenticationCallback
    {
        private readonly Action _onSuccess;
        private readonly Action _onFailure;

        public BiometricAuthenticationCallback(Action onSuccess, Action onFailure)
        {
            _onSuccess = onSuccess;
            _onFailure = onFailure;
        }

        public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
        {
            // The caller's success action runs before the base class handler.
            _onSuccess?.Invoke();
            base.OnAuthenticationSucceeded(result);
        }

        /// <summary>
        /// Android calls this for each unrecognized attempt while the prompt stays open, so
        /// onFailure can run several times during one prompt. Errors and cancellation arrive
        /// through OnAuthenticationError.
        /// </summary>
        public override void OnAuthenticationFailed()
        {
            _onFailure?.Invoke();
            base.OnAuthenticationFailed();
        }

        /// <summary>
        /// The prompt has closed: dismissed by the user, locked out after too many attempts or
        /// failed for good.
        /// </summary>
        public override void OnAuthenticationError(BiometricErrorCode errorCode, Java.Lang.ICharSequence errString)
        {
            _onFailure?.Invoke();
            base.OnAuthenticationError(errorCode, errString);
        }
    }
}

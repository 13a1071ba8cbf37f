/*
 * Shows a text-only dialog and keeps a FingerprintManagerCompat scan running only while the
 * fragment is resumed: OnResume creates a fresh cancellation signal and starts listening, and
 * OnPause cancels it. The nested Callback holds the fragment, updates its status text, invokes the
 * stored actions and dismisses it. Translations come from the shared ITranslationService.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Hardware.Fingerprint;
using FreshMvvm;
using ObriMex.Droid.Services;
using ObriMex.Services;

namespace ObriMex.Droid.Views
{
    /// <summary>
    /// The app's own fingerprint dialog for API 23 to 27: listens for a fingerprint while shown,
    /// calls onSuccess and closes on a match, reports a miss and calls onFailure, and calls
    /// onFailure and closes when the scan is cancelled.
    /// </summary>
    public class FingerprintDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        private readonly Action _onSuccess;
        private readonly Action _onFailure;
        /// <summary>
        /// Resolved in a field initializer, so the container must be set up before the fragment is
        /// constructed.
        /// </summary>
        private readonly ITranslationService _translationService = FreshIOC.Container.Resolve<ITranslationService>();
        /// <summary>
        /// Replaced on every resume, because a cancelled signal stays cancelled and cannot be
        /// reused.
        /// </summary>
        private AndroidX.Core.OS.CancellationSignal _cancellationSignal;
        private TextView _status;

        public FingerprintDialogFragment(Action onSuccess, Action onFailure)
        {
            _onSuccess = onSuccess;
            _onFailure = onFailure;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The whole view is one TextView: the title, the description and the prompt to touch
            // the sensor, each on its own line. Callback later overwrites this text.
            _status = new TextView(Context)
            {
                Text = _translationService.Translate("FingerprintDialogFragment_Title") + "\n" +
                       _translationService.Translate("FingerprintDialogFragment_FingerprintDescription") + "\n" +
                       _translationService.Translate("FingerprintDialogFragment_FingerprintStatus_TouchSensor")
            };
            return _status;
        }

        public override void OnResume()
        {
            base.OnResume();
            _cancellationSignal = new AndroidX.Core.OS.CancellationSignal();
            FingerprintManagerCompat.From(Context).Authenticate(
                new FingerprintCryptoObjectHelper().BuildCryptoObject(), 0, _cancellationSignal, new Callback(this), null);
        }

        public override void OnPause()
        {
            base.OnPause();
            // Stops the scan while the dialog is not in the foreground.
            _cancellationSignal?.Cancel();
        }

        /// <summary>
        /// Nested so it can reach the fragment's private fields; on success it shows the success
        /// text, runs onSuccess and then dismisses.
        /// </summary>
        private class Callback : FingerprintManagerCompat.AuthenticationCallback
        {
            private readonly FingerprintDialogFragment _fragment;

            public Callback(FingerprintDialogFragment fragment)
            {
                _fragment = fragment;
            }

            public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
            {
                _fragment._status.Text = _fragment._translationService.Translate("FingerprintDialogFragment_FingerprintStatus_Success");
                _fragment._onSuccess?.Invoke();
                _fragment.Dismiss();
            }

            public override void OnAuthenticationFailed()
            {
                _fragment._status.Text = _fragment._translationService.Translate("FingerprintDialogFragment_FingerprintStatus_NotRecognised");
                // A fingerprint that is not recognised does not end the scan, so the dialog stays
                // open and onFailure can run several times.
                _fragment._onFailure?.Invoke();
            }

            public override void OnAuthenticationError(int errMsgId, string errString)
            {
                // An error, including cancellation, ends the scan, so the dialog is closed.
                _fragment._onFailure?.Invoke();
                _fragment.Dismiss();
            }
        }
    }
}

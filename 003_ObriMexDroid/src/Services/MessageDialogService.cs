/*
 * Shows a non-cancelable alert dialog and returns a task that completes when a button is pressed:
 * true for the positive button, false for the optional negative one. Context must be an Activity;
 * otherwise the task completes at once with false and nothing is shown. IsShowing is set before
 * the dialog is posted to the UI thread and cleared in either button handler.
 */
using Android.App;
using Android.Content;
using ObriMex.Services;
using System;
using System.Threading.Tasks;

namespace ObriMex.Droid.Services
{
    public class MessageDialogService : IMessageDialogService
    {
        public bool IsShowing { get; set; }
        public object Context { get; set; }

        public Task<bool> Show(string message, string title, string positiveButtonText, string optionalNegativeButtonText = null)
        {
            if (string.IsNullOrEmpty(title))
                throw new ArgumentException("title cannot be null or empty");

            if (string.IsNullOrEmpty(message))
                throw new ArgumentException("title cannot be null or empty");

            if (string.IsNullOrEmpty(positiveButtonText))
                throw new ArgumentException("positiveButtonText cannot be null or empty");

            // The TaskCompletionSource turns the button callbacks into the awaited result. With no
            // negative button, the positive button is the only way to complete it.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            var activity = Context as Activity;
            if (activity == null)
            {
                tcs.SetResult(false);
                return tcs.Task;
            }

            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(title)
              .SetMessage(message)
              .SetPositiveButton(positiveButtonText, (s, e) =>
              {
                  (s as AlertDialog).Dismiss();
                  IsShowing = false;
                  tcs.SetResult(true);
              });

            // Back presses and outside taps cannot dismiss the dialog, since that would leave the
            // task without a result.
            builder.SetCancelable(false);

            if (!string.IsNullOrEmpty(optionalNegativeButtonText))
            {
                builder.SetNegativeButton(optionalNegativeButtonText, (s, e) =>
                {
                    (s as AlertDialog).Dismiss();
                    IsShowing = false;
                    tcs.SetResult(false);
                });
            }

            IsShowing = true;
            activity.RunOnUiThread(() =>
            {
                builder.Show();
            });

            return tcs.Task;
        }
    }
}

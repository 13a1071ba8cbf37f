/*
 * Opens an activity when a notification is tapped. A missing or blank "action" extra leads to
 * SplashActivity, and any other value to NotificationActivity, with all extras copied onto the new
 * intent. Notification 0 is cancelled first. Failures are reported as an analytics event carrying
 * the exception message, not written to the log.
 */
using Android.App;
using Android.Content;
using ObriMex.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ObriMex.Droid.Services
{
    [Service]
    public class NotificationIntentService : IntentService
    {
        public NotificationIntentService() : base("NotificationIntentService") { }

        protected override async void OnHandleIntent(Intent intent)
        {
            try
            {
                var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                notificationManager.Cancel(0);

                var action = intent?.Extras?.GetString("action");
                if (string.IsNullOrWhiteSpace(action))
                    action = "default";

                var buttonClickIntent = action == "default"
                    ? new Intent(this, typeof(SplashActivity))
                    : new Intent(this, typeof(NotificationActivity));

                if (intent?.Extras != null)
                {
                    buttonClickIntent.PutExtras(intent.Extras);
                }
                // NewTask is required because the activity is started from a service, not from
                // another activity.
                buttonClickIntent.AddFlags(ActivityFlags.NewTask);

                StartActivity(buttonClickIntent);

            }
            catch (Exception e)
            {
                var analytics = FreshMvvm.FreshIOC.Container.Resolve<IAnalyticsService>();
                analytics?.TrackEvent(AnalyticsEvents.Error_NotificationHandlingOnBackroundActionFailure, new Dictionary<string, string>() { { "Exception", e.Message }, { "IsAppRunning", Xamarin.Forms.Forms.IsInitialized.ToString() } });
            }
        }
    }
}

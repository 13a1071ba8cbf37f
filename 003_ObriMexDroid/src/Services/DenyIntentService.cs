/*
 * Handles the deny action of a push notification in the background. It clears notification id 0,
 * reads the token value from the intent extras, sends the deny synchronously, then records an
 * analytics event. Exceptions, including one from a missing extras bundle, are caught and logged.
 */
using Android.App;
using Android.Content;
using ObriMex.Services;
using System;
using System.Collections.Generic;

namespace ObriMex.Droid.Services
{
    [Service]
    public class DenyIntentService : IntentService
    {
        public DenyIntentService() : base("DenyIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            // Cancelling before the try removes the notification even when reading the extras or
            // sending the deny fails.
            notificationManager.Cancel(0);
            try
            {
                var token = intent.Extras.GetString("lorvilin");
                // The deny is waited for, so the service does not stop before it is sent. Analytics
                // follows only a successful deny.
                App.DenyToken(token).GetAwaiter().GetResult();
                var analytics = FreshMvvm.FreshIOC.Container.Resolve<IAnalyticsService>();
                analytics?.TrackEvent(AnalyticsEvents.RemotePushNotification_DenyOnBackroundActionSelected, new Dictionary<string, string>() { { "IsInBackground", "true" }, { "IsAppRunning", Xamarin.Forms.Forms.IsInitialized.ToString() } });
            }
            catch (Exception e)
            {
                ObriMex.Core.Log.Error("Deny action error", e);
            }
        }
    }
}

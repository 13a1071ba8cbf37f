/*
 * Handles the accept action of a push notification in the background. It clears notification id 0,
 * reads the token value and an optional location flag from the intent extras, sends the accept
 * synchronously, then records an analytics event. Any exception, including one from a missing
 * extras bundle, is caught and logged, so nothing propagates out of the service.
 */
using Android.App;
using Android.Content;
using ObriMex.Services;
using System;
using System.Collections.Generic;

namespace ObriMex.Droid.Services
{
    [Service]
    public class AcceptIntentService : IntentService
    {
        public AcceptIntentService() : base("AcceptIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.Cancel(0);
            try
            {
                var token = intent.Extras.GetString("lorvilin");
                var requiredLocation = intent.Extras.GetString("requiredLocation");
                // The flag is parsed only when present: "true" or "false" in any letter case
                // converts. Any other text throws FormatException, which lands in the catch below,
                // so the accept is not sent.
                bool locationRequired = !string.IsNullOrWhiteSpace(requiredLocation) ? Convert.ToBoolean(requiredLocation) : false;
                // The accept is waited for, so the service does not stop before it is sent.
                App.AcceptToken(token, false, locationRequired).GetAwaiter().GetResult();
                var analytics = FreshMvvm.FreshIOC.Container.Resolve<IAnalyticsService>();
                analytics?.TrackEvent(AnalyticsEvents.RemotePushNotification_AcceptOnBackroundActionSelected, new Dictionary<string, string>() { { "IsInBackground", "true" }, { "IsAppRunning", Xamarin.Forms.Forms.IsInitialized.ToString() } });

            }
            catch (Exception e)
            {
                ObriMex.Core.Log.Error("Accept action error", e);
            }
        }
    }
}

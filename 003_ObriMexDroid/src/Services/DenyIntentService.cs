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

        protected override async void OnHandleIntent(Intent intent)
        {
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            // The notification is dismissed before the deny runs, so it disappears even if denying
            // fails.
            notificationManager.Cancel(0);
            try
            {
                var token = intent.Extras.GetString("lorvilin");
                // Analytics follows only a successful deny. Errors are logged because an exception
                // escaping async void would crash the process.
                await App.DenyToken(App.TokenPayLoad);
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

/*
 * Handles a notification tap: it clears notification 0, then starts SplashActivity for a missing
 * or "default" action and NotificationActivity for any other action. All original extras are
 * copied to the new intent. NoHistory keeps it off the back stack. Failures are reported as a
 * NotificationFailed analytics event with the exception message and whether Forms is initialised.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using FreshMvvm;
using ObriMex.Services;

namespace ObriMex.Droid
{
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = false, NoHistory = true)]
    public class NotificationTrampolineActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try
            {

                // clearing notification
                var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                // Cancels only the notification with id 0.
                notificationManager.Cancel(0);

                var intent = this.Intent;
                var action = intent?.Extras?.GetString("action");
                var msg = this.Intent?.Extras?.GetString("lorvilin");

                // A blank action is treated as "default", which sends the tap through the splash
                // screen.
                if (string.IsNullOrWhiteSpace(action)) action = "default";

                var new_intent = new Intent(this, action == "default" ? typeof(SplashActivity) : typeof(NotificationActivity));
                // Copying every extra lets the target activity read "action", "lorvilin" and the
                // other keys exactly as they were sent.
                if (intent?.Extras != null)
                    new_intent.PutExtras(intent.Extras);

                // The NewTask flag starts the target activity in a new task.
                new_intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(new_intent);

                this.Finish();
            }
            catch (System.Exception ex)
            {
                var analyticsService = FreshIOC.Container.Resolve<IAnalyticsService>();
                analyticsService?.TrackEvent(AnalyticsEvents.NotificationFailed, new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "Exception", ex.Message },
                        { "IsAppRunning", Xamarin.Forms.Forms.IsInitialized.ToString() },
                    });
            }

            // Reached after the try block completes or the catch block runs, so the trampoline
            // also closes when forwarding throws.
            this.Finish();
        }
    }
}

/*
 * When Firebase refreshes the instance id token, wakeful work is queued on
 * RegistrationIntentService, which sends the new token to the app server.
 */
using Android.App;
using Firebase.Iid;

namespace ObriMex.Droid.Services
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyInstanceIDListenerService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            WakefulIntentService.SendWakefulWork(this, typeof(RegistrationIntentService));
        }
    }
}

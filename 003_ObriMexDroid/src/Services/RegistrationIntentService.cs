using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Iid;
using Android.Media;
using ObriMex.Services;
using ObriMex.Core;
using System;

namespace ObriMex.Droid.Services
{
    [Service(Exported = false)]
    public class RegistrationIntentService : WakefulIntentService
    {
        static readonly object Locker = new object();
        public RegistrationIntentService() : base("RegistrationIntentService") { }

        /// <summary>
        /// Runs while WakefulIntentService holds a wake lock for this work.
        /// </summary>
        protected override void DoWakefulWork(Intent intent)
        {
            try
            {
                Log.Info("RegistrationIntentService", "Calling InstanceID.GetToken");
                // Serializes token reads across overlapping work items. The upload is waited for,
                // so the wake lock is held until it completes and its failure is logged below.
                lock (Locker)
                {
                    var token = FirebaseInstanceId.Instance.Token;
                    SendRegistrationToAppServer(token).GetAwaiter().GetResult();
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error("RegistrationIntentService Failed to get a registration token", e);
            }
        }

        async Task SendRegistrationToAppServer(string token)
        {
            await App.RegisterPushnotificationToken(token);
        }
    }
}

/*
 * Keeps the device awake from the moment work is handed to the service until a subclass finishes
 * it. SendWakefulWork takes one process-wide partial wake lock and starts the service.
 * OnHandleIntent runs DoWakefulWork on the IntentService worker thread and releases one hold in
 * finally, even when the work throws. The lock is reference counted, so two sends need two
 * releases before the device may sleep again.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace ObriMex.Droid.Services
{
    /// <summary>
    /// An IntentService whose work runs under a partial wake lock, taken when the work is sent and
    /// released when DoWakefulWork returns, so the device does not sleep in between.
    /// </summary>
    public abstract class WakefulIntentService : IntentService
    {
        private const string LockName = "ObriMex.Droid.WakefulIntentService";
        private static readonly object Locker = new object();
        private static PowerManager.WakeLock _wakeLock;

        protected WakefulIntentService(string name) : base(name)
        {
        }

        public static void SendWakefulWork(Context context, Type serviceType)
        {
            // Acquired before StartService, so the device cannot sleep before the service begins
            // its work.
            GetLock(context).Acquire();
            context.StartService(new Intent(context, serviceType));
        }

        protected abstract void DoWakefulWork(Intent intent);

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                DoWakefulWork(intent);
            }
            finally
            {
                var wakeLock = GetLock(this);
                // Releasing a reference-counted lock that is not held throws, hence the IsHeld
                // check.
                if (wakeLock.IsHeld)
                {
                    wakeLock.Release();
                }
            }
        }

        /// <summary>
        /// Created lazily under Locker, so concurrent callers share one lock.
        /// </summary>
        private static PowerManager.WakeLock GetLock(Context context)
        {
            lock (Locker)
            {
                if (_wakeLock == null)
                {
                    var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
                    _wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, LockName);
                    _wakeLock.SetReferenceCounted(true);
                }

                return _wakeLock;
            }
        }
    }
}

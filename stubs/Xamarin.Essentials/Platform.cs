// Stand-in for Xamarin.Essentials: Platform, the current activity and the permission requests made through it.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static readonly Dictionary<int, TaskCompletionSource<bool>> Requests = new Dictionary<int, TaskCompletionSource<bool>>();
        static Activity _initActivity;
        static int _nextRequestCode = 24000;

        /// <summary>
        /// The activity on top of the phone's back stack, else the one given to Init.
        /// </summary>
        public static Activity CurrentActivity => DeviceHost.CurrentActivity ?? _initActivity;

        public static void Init(Activity activity, Bundle bundle)
        {
            _initActivity = activity;
        }

        /// <summary>
        /// The activity hands on its permission results; those of Essentials' requests complete them.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            TaskCompletionSource<bool> request;
            lock (Requests)
            {
                if (!Requests.Remove(requestCode, out request))
                {
                    return;
                }
            }

            request.TrySetResult(true);
        }

        /// <summary>
        /// Asks through the current activity, whose OnRequestPermissionsResult must call
        /// OnRequestPermissionsResult above; with no activity the phone's person grants at once.
        /// </summary>
        internal static Task RequestPermissionsAsync(string[] permissions)
        {
            var activity = CurrentActivity;
            if (activity == null || activity.IsDestroyed)
            {
                DeviceHost.Grant(permissions);
                return Task.CompletedTask;
            }

            var request = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var requestCode = Interlocked.Increment(ref _nextRequestCode);
            lock (Requests)
            {
                Requests[requestCode] = request;
            }

            activity.RequestPermissions(permissions, requestCode);
            return request.Task;
        }
    }
}

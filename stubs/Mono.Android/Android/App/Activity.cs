// Stand-in for Mono.Android: android.app.Activity, a screen whose lifecycle DeviceHost drives.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    public class Activity : ContextWrapper
    {
        Window _window;

        internal ActivityState State;
        internal Activity ResultTo;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal readonly List<(int RequestCode, Result ResultCode, Intent Data)> PendingResults = new List<(int, Result, Intent)>();

        public Intent Intent { get; set; }

        public Window Window => _window ?? (_window = new Window(this));

        public Application Application => DeviceHost.ApplicationContext as Application;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed => State == ActivityState.Destroyed;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application?.DispatchActivityLifecycle(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            Application?.DispatchActivityLifecycle(c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            Application?.DispatchActivityLifecycle(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            Application?.DispatchActivityLifecycle(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            Application?.DispatchActivityLifecycle(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            Application?.DispatchActivityLifecycle(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Finishes the activity, as Android's default back key does.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// The activity leaves the back stack; its result goes to the activity that started it for
        /// a result.
        /// </summary>
        public virtual void Finish()
        {
            lock (this)
            {
                if (IsFinishing)
                {
                    return;
                }

                IsFinishing = true;
            }

            DeviceHost.FinishActivity(this);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public override void StartActivity(Intent intent)
        {
            DeviceHost.StartActivity(intent, this, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            DeviceHost.StartActivity(intent, this, requestCode);
        }

        /// <summary>
        /// There is no separate UI thread here: the action runs at once.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            action();
        }

        /// <summary>
        /// The phone's person grants what the app asks; OnRequestPermissionsResult follows.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            DeviceHost.RequestPermissions(this, permissions, requestCode);
        }

        internal void MarkFinishing()
        {
            lock (this)
            {
                IsFinishing = true;
            }
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            State = ActivityState.Created;
            // Android throws SuperNotCalledException when an override of OnCreate (or OnStart,
            // OnResume, OnPause, OnStop, OnDestroy) skips the base call; this stub has no such
            // check, and an override that skips the base only leaves the application's lifecycle
            // callbacks undispatched.
            OnCreate(savedInstanceState);
        }

        internal void PerformStart()
        {
            State = ActivityState.Started;
            OnStart();
        }

        internal void PerformRestart()
        {
            OnRestart();
        }

        internal void PerformResume()
        {
            State = ActivityState.Resumed;
            OnResume();
        }

        internal void PerformPause()
        {
            State = ActivityState.Paused;
            OnPause();
        }

        internal void PerformStop()
        {
            State = ActivityState.Stopped;
            OnStop();
        }

        internal void PerformDestroy()
        {
            State = ActivityState.Destroyed;
            OnDestroy();
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        internal void PerformRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

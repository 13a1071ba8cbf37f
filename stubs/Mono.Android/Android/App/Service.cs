// Stand-in for Mono.Android: android.app.Service and IntentService, started by Context.StartService.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        internal virtual bool CanStop => true;

        public void StopSelf()
        {
            DeviceHost.StopService(this);
        }
    }

    /// <summary>
    /// Handles each started intent in turn on its own worker thread, then stops itself.
    /// </summary>
    public abstract class IntentService : Service
    {
        readonly Queue<Intent> _queue = new Queue<Intent>();
        readonly string _name;
        bool _working;

        protected IntentService(string name)
        {
            _name = name;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            lock (_queue)
            {
                _queue.Enqueue(intent);
                if (_working)
                {
                    return StartCommandResult.NotSticky;
                }

                _working = true;
            }

            DeviceHost.BackgroundWorkStarted();
            // Each burst of intents gets a new thread that ends once the queue is empty. Android's
            // IntentService keeps a single worker thread from OnCreate until OnDestroy.
            new Thread(Work) { Name = "IntentService[" + _name + "]", IsBackground = true }.Start();
            return StartCommandResult.NotSticky;
        }

        protected abstract void OnHandleIntent(Intent intent);

        internal override bool CanStop
        {
            get
            {
                lock (_queue)
                {
                    return !_working;
                }
            }
        }

        void Work()
        {
            try
            {
                while (true)
                {
                    Intent intent;
                    lock (_queue)
                    {
                        if (_queue.Count == 0)
                        {
                            _working = false;
                            break;
                        }

                        intent = _queue.Dequeue();
                    }

                    try
                    {
                        OnHandleIntent(intent);
                    }
                    catch (Exception e)
                    {
                        // The exception is reported and the next queued intent still runs. On
                        // Android it goes uncaught on the worker thread and ends the app's
                        // process.
                        DeviceHost.ReportCrash(_name, e);
                    }
                }

                StopSelf();
            }
            finally
            {
                DeviceHost.BackgroundWorkEnded();
            }
        }
    }
}

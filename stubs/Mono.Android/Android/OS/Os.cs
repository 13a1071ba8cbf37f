// Stand-in for Mono.Android: android.os cancellation signals, handlers, binders and wake locks.
using System;

namespace Android.OS
{
    /// <summary>
    /// Handlers post to the main thread, which here is whichever thread runs the code.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
    }

    public sealed class CancellationSignal : Java.Lang.Object
    {
        event Action Canceled;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            Action canceled;
            lock (this)
            {
                if (IsCanceled)
                {
                    return;
                }

                IsCanceled = true;
                canceled = Canceled;
                Canceled = null;
            }

            canceled?.Invoke();
        }

        /// <summary>
        /// Runs the action when the signal is cancelled (at once if it already is).
        /// </summary>
        internal void WhenCanceled(Action action)
        {
            lock (this)
            {
                if (!IsCanceled)
                {
                    Canceled += action;
                    return;
                }
            }

            action();
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        internal static readonly PowerManager Instance = new PowerManager();

        PowerManager()
        {
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock(tag);
        }

        /// <summary>
        /// Keeps the CPU running while held; reference counted unless told otherwise.
        /// </summary>
        public sealed class WakeLock : Java.Lang.Object
        {
            int _count;
            bool _referenceCounted = true;

            internal WakeLock(string tag)
            {
                Tag = tag;
            }

            public string Tag { get; }

            public bool IsHeld
            {
                get
                {
                    lock (this)
                    {
                        return _count > 0;
                    }
                }
            }

            public void SetReferenceCounted(bool value)
            {
                lock (this)
                {
                    _referenceCounted = value;
                }
            }

            public void Acquire()
            {
                lock (this)
                {
                    _count = _referenceCounted ? _count + 1 : 1;
                }
            }

            public void Release()
            {
                lock (this)
                {
                    if (_count == 0)
                    {
                        throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
                    }

                    _count = _referenceCounted ? _count - 1 : 0;
                }
            }
        }
    }
}

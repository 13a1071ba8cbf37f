// Stand-in for Mono.Android: android.app.PendingIntent, an intent the system sends later for the app.
using System;
using Android.Content;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    /// <summary>
    /// Each call makes its own pending intent with a copy of the intent and its extras. A OneShot
    /// one can be sent once.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind
        {
            Activity,
            Service,
        }

        readonly Kind _kind;
        readonly Context _context;
        readonly PendingIntentFlags _flags;
        bool _canceled;

        PendingIntent(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            _kind = kind;
            _context = context;
            _flags = flags;
            RequestCode = requestCode;
            Intent = new Intent(intent);
        }

        internal Intent Intent { get; }

        internal int RequestCode { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(Kind.Activity, context, requestCode, intent, flags);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(Kind.Service, context, requestCode, intent, flags);
        }

        /// <summary>
        /// Starts the activity (in a new task, as from outside the app), starts the service or sends
        /// the broadcast.
        /// </summary>
        public void Send()
        {
            lock (this)
            {
                if (_canceled)
                {
                    throw new CanceledException();
                }

                if ((_flags & PendingIntentFlags.OneShot) != 0)
                {
                    _canceled = true;
                }
            }

            var intent = new Intent(Intent);
            if (_kind == Kind.Activity)
            {
                intent.AddFlags(ActivityFlags.NewTask);
                DeviceHost.StartActivity(intent, null, -1);
            }
            else
            {
                DeviceHost.StartService(intent);
            }
        }

        public class CanceledException : Java.Lang.Exception
        {
            public CanceledException()
                : base("PendingIntent was canceled")
            {
            }
        }
    }
}

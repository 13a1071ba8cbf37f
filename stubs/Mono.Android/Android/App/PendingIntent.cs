// Stand-in for Mono.Android: android.app.PendingIntent, an intent the system sends later for the app.
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Keeps a copy of the intent and its extras. As on Android, asking again for an intent equal to
    /// a live pending intent's (the same kind, request code, component, action and data; extras
    /// aside) gives back that pending intent: with the new extras under UpdateCurrent, else with its
    /// old ones. A OneShot one can be sent once.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind
        {
            Activity,
            Service,
        }

        static readonly List<PendingIntent> Live = new List<PendingIntent>();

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

        internal Intent Intent { get; private set; }

        internal int RequestCode { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(Kind.Activity, context, requestCode, intent, flags);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(Kind.Service, context, requestCode, intent, flags);
        }

        static PendingIntent Get(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Live)
            {
                Live.RemoveAll(p => p._canceled);
                var existing = Live.FirstOrDefault(p => p._kind == kind && p.RequestCode == requestCode && p.Intent.ComponentType == intent.ComponentType
                                                       && p.Intent.Action == intent.Action && Equals(p.Intent.Data, intent.Data));
                if (existing == null)
                {
                    existing = new PendingIntent(kind, context, requestCode, intent, flags);
                    Live.Add(existing);
                }
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                {
                    existing.Intent = new Intent(intent);
                }

                return existing;
            }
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

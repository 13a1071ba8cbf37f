// Stand-in for Mono.Android: AndroidX.Core helpers (notification builder, permission checks, fingerprint manager).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Javax.Crypto;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text;

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        /// <summary>
        /// Builds an Android.App.Notification with what was set.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();
            readonly List<Notification.Action> _actions = new List<Notification.Action>();

            public Builder(Context context)
                : this(context, null)
            {
            }

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            /// <summary>
            /// The defaults value is dropped in this stub, unlike NotificationCompat.Builder, which
            /// applies it to the built notification.
            /// </summary>
            public Builder SetDefaults(int defaults)
            {
                return this;
            }

            public Builder SetPriority(int pri)
            {
                _notification.Priority = (NotificationPriority)pri;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                _notification.Ticker = tickerText;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                _notification.BigText = (style as BigTextStyle)?.Text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.Flags = autoCancel ? _notification.Flags | NotificationFlags.AutoCancel : _notification.Flags & ~NotificationFlags.AutoCancel;
                return this;
            }

            /// <summary>
            /// The sound is ignored here, while the AndroidX builder sets it on the notification.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder AddAction(int icon, string title, PendingIntent intent)
            {
                _actions.Add(new Notification.Action(icon, title, intent));
                return this;
            }

            /// <summary>
            /// Every call returns the same Notification object, so a setter called after Build
            /// changes a notification that was already built; the AndroidX builder makes a new
            /// Notification on each call.
            /// </summary>
            public Notification Build()
            {
                _notification.Actions = _actions.ToArray();
                return _notification;
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            // A null context falls back to the application context in this stub, where AndroidX's
            // ContextCompat fails on a null context.
            return (context ?? Android.App.Application.Context).CheckSelfPermission(permission);
        }

        /// <summary>
        /// Drawables are not read here: every one is a plain shape drawable.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id)
        {
            return new GradientDrawable();
        }
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    /// <summary>
    /// The fingerprint sensor: Authenticate shows an open item answered "touch" (success when a
    /// fingerprint is enrolled), "wrong" (not recognised, keeps listening) or "cancel" (error 5,
    /// operation cancelled).
    /// </summary>
    public class FingerprintManagerCompat : Java.Lang.Object
    {
        public const int FingerprintErrorCanceled = 5;

        FingerprintManagerCompat()
        {
        }

        public static FingerprintManagerCompat From(Context context)
        {
            return new FingerprintManagerCompat();
        }

        /// <summary>
        /// Always true here, whatever the device, while the AndroidX class reports whether a sensor
        /// is actually present.
        /// </summary>
        public bool IsHardwareDetected => true;

        public bool HasEnrolledFingerprints => DeviceHost.FingerprintEnrolled;

        /// <summary>
        /// The flags and handler are ignored, so the callback runs on whichever thread answers the
        /// item rather than on the given handler as in AndroidX.
        /// </summary>
        public void Authenticate(CryptoObject crypto, int flags, AndroidX.Core.OS.CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
        {
            var item = new Item(crypto, callback);
            DeviceHost.AddItem(item);
            cancel?.WhenCanceled(() => DeviceHost.RemoveItem(item));
        }

        public class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Cipher cipher)
            {
                Cipher = cipher;
            }

            public Cipher Cipher { get; }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationError(int errMsgId, string errString)
            {
            }
        }

        sealed class Item : DeviceHost.OpenItem
        {
            readonly CryptoObject _crypto;
            readonly AuthenticationCallback _callback;

            public Item(CryptoObject crypto, AuthenticationCallback callback)
            {
                _crypto = crypto;
                _callback = callback;
            }

            public override string Describe()
            {
                return "Fingerprint sensor: touch the sensor\nAnswers: touch, wrong, cancel";
            }

            public override void Answer(string line)
            {
                var answer = line?.Trim() ?? "";
                if (answer.Equals("touch", StringComparison.OrdinalIgnoreCase) && DeviceHost.FingerprintEnrolled)
                {
                    DeviceHost.RemoveItem(this);
                    _callback?.OnAuthenticationSucceeded(new AuthenticationResult(_crypto));
                }
                else if (answer.Equals("touch", StringComparison.OrdinalIgnoreCase) || answer.Equals("wrong", StringComparison.OrdinalIgnoreCase))
                {
                    _callback?.OnAuthenticationFailed();
                }
                else if (answer.Equals("cancel", StringComparison.OrdinalIgnoreCase))
                {
                    DeviceHost.RemoveItem(this);
                    _callback?.OnAuthenticationError(FingerprintErrorCanceled, "Fingerprint operation canceled.");
                }
            }
        }
    }
}

namespace AndroidX.Core.OS
{
    /// <summary>
    /// androidx.core.os.CancellationSignal: cancels a pending operation such as a fingerprint scan.
    /// </summary>
    public sealed class CancellationSignal : Java.Lang.Object
    {
        private readonly Android.OS.CancellationSignal _signal = new Android.OS.CancellationSignal();

        public void Cancel()
        {
            _signal.Cancel();
        }

        internal void WhenCanceled(Action action)
        {
            _signal.WhenCanceled(action);
        }
    }
}

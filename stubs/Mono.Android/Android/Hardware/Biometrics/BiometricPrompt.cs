// Stand-in for Mono.Android: android.hardware.biometrics.BiometricPrompt, shown as an open item (touch, wrong, cancel; back dismisses it).
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Util.Concurrent;

namespace Android.Hardware.Biometrics
{
    public enum BiometricErrorCode
    {
        UserCanceled = 10,
    }

    public class BiometricPrompt : Java.Lang.Object
    {
        readonly Builder _builder;

        BiometricPrompt(Builder builder)
        {
            _builder = builder;
        }

        /// <summary>
        /// Shows the prompt until a finger is recognised, the negative button is pressed or the
        /// signal is cancelled; callbacks run on the executor.
        /// </summary>
        public void Authenticate(CancellationSignal cancel, IExecutor executor, AuthenticationCallback callback)
        {
            var item = new Item(this, executor, callback);
            DeviceHost.AddItem(item);
            // A null signal is accepted here, and a null executor makes Run call the callbacks on
            // the answering thread; Android's Authenticate throws when the signal, executor or
            // callback is null.
            cancel?.WhenCanceled(() => DeviceHost.RemoveItem(item));
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationError(BiometricErrorCode errorCode, Java.Lang.ICharSequence errString)
            {
            }
        }

        sealed class Text : Java.Lang.Object, Java.Lang.ICharSequence
        {
            readonly string _text;

            public Text(string text)
            {
                _text = text;
            }

            public override string ToString()
            {
                return _text;
            }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult()
            {
            }
        }

        /// <summary>
        /// Answers: "touch" (an enrolled finger: success; none enrolled: not recognised), "wrong"
        /// (not recognised, the prompt stays), "cancel" or the negative button's text.
        /// </summary>
        sealed class Item : DeviceHost.OpenItem
        {
            readonly BiometricPrompt _prompt;
            readonly IExecutor _executor;
            readonly AuthenticationCallback _callback;

            public Item(BiometricPrompt prompt, IExecutor executor, AuthenticationCallback callback)
            {
                _prompt = prompt;
                _executor = executor;
                _callback = callback;
            }

            public override string Describe()
            {
                var b = _prompt._builder;
                var text = new StringBuilder();
                text.AppendLine("Biometric prompt: " + b.Title);
                if (!string.IsNullOrEmpty(b.Subtitle))
                {
                    text.AppendLine(b.Subtitle);
                }

                if (!string.IsNullOrEmpty(b.Description))
                {
                    text.AppendLine(b.Description);
                }

                text.Append("Answers: touch, wrong, " + (b.NegativeText ?? "cancel"));
                return text.ToString();
            }

            public override void Answer(string line)
            {
                var answer = line?.Trim() ?? "";
                var b = _prompt._builder;
                if (answer.Equals("touch", StringComparison.OrdinalIgnoreCase) && DeviceHost.FingerprintEnrolled)
                {
                    DeviceHost.RemoveItem(this);
                    Run(_executor, () => _callback.OnAuthenticationSucceeded(new AuthenticationResult()));
                }
                else if (answer.Equals("touch", StringComparison.OrdinalIgnoreCase) || answer.Equals("wrong", StringComparison.OrdinalIgnoreCase))
                {
                    Run(_executor, () => _callback.OnAuthenticationFailed());
                }
                else if (answer.Equals("cancel", StringComparison.OrdinalIgnoreCase) || string.Equals(answer, b.NegativeText, StringComparison.OrdinalIgnoreCase))
                {
                    DeviceHost.RemoveItem(this);
                    Run(b.NegativeExecutor, () => b.NegativeListener?.OnClick(null, (int)DialogButtonType.Negative));
                }
            }

            /// <summary>
            /// The back key dismisses the prompt as a cancellation by the user, as on Android.
            /// </summary>
            internal override void Back()
            {
                DeviceHost.RemoveItem(this);
                Run(_executor, () => _callback.OnAuthenticationError(BiometricErrorCode.UserCanceled, new Text("Authentication canceled by user.")));
            }
        }

        static void Run(IExecutor executor, System.Action action)
        {
            if (executor == null)
            {
                action();
            }
            else
            {
                executor.Execute(new Java.Lang.Runnable(action));
            }
        }

        public class Builder : Java.Lang.Object
        {
            internal string Title;
            internal string Subtitle;
            internal string Description;
            internal string NegativeText;
            internal IExecutor NegativeExecutor;
            internal IDialogInterfaceOnClickListener NegativeListener;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetSubtitle(string subtitle)
            {
                Subtitle = subtitle;
                return this;
            }

            public Builder SetNegativeButton(string text, IExecutor executor, IDialogInterfaceOnClickListener listener)
            {
                NegativeText = text;
                NegativeExecutor = executor;
                NegativeListener = listener;
                return this;
            }

            /// <summary>
            /// A prompt needs a title and a negative button, as on Android.
            /// </summary>
            public BiometricPrompt Build()
            {
                if (string.IsNullOrEmpty(Title))
                {
                    throw new Java.Lang.IllegalStateException("Title must be set and non-empty");
                }

                if (NegativeText == null)
                {
                    throw new Java.Lang.IllegalStateException("Negative text must be set and non-empty");
                }

                return new BiometricPrompt(this);
            }
        }
    }
}

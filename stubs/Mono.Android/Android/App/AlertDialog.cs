// Stand-in for Mono.Android: android.app.AlertDialog, shown as an open item the person answers with a button.
using System;
using System.Text;
using Android.Content;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public bool IsShowing { get; internal set; }

        /// <summary>
        /// Show and Dismiss do nothing in this base class and IsShowing stays false, unlike
        /// Android, where Dialog.show puts the window on screen; only AlertDialog overrides them
        /// here.
        /// </summary>
        public virtual void Show()
        {
        }

        public virtual void Dismiss()
        {
        }

        /// <summary>
        /// Cancel only dismisses here, while Android's Dialog.cancel also calls an
        /// OnCancelListener, which this class has no way to set.
        /// </summary>
        public virtual void Cancel()
        {
            Dismiss();
        }
    }

    /// <summary>
    /// Answered with a button's text: that button's handler runs with the dialog as sender and the
    /// dialog closes. "cancel" closes a cancelable dialog without a handler.
    /// </summary>
    public class AlertDialog : Dialog
    {
        readonly Builder _builder;
        readonly Item _item;

        AlertDialog(Builder builder)
        {
            _builder = builder;
            _item = new Item(this);
        }

        public override void Show()
        {
            if (IsShowing)
            {
                return;
            }

            IsShowing = true;
            DeviceHost.AddItem(_item);
        }

        public override void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }

            IsShowing = false;
            DeviceHost.RemoveItem(_item);
        }

        sealed class Item : DeviceHost.OpenItem
        {
            readonly AlertDialog _dialog;

            public Item(AlertDialog dialog)
            {
                _dialog = dialog;
            }

            public override string Describe()
            {
                var b = _dialog._builder;
                var text = new StringBuilder();
                text.AppendLine("Dialog: " + b.Title);
                if (!string.IsNullOrEmpty(b.Message))
                {
                    text.AppendLine(b.Message);
                }

                text.Append("Buttons:");
                foreach (var button in new[] { b.Negative.Text, b.Neutral.Text, b.Positive.Text })
                {
                    if (button != null)
                    {
                        text.Append(" [" + button + "]");
                    }
                }

                return text.ToString();
            }

            public override void Answer(string line)
            {
                var b = _dialog._builder;
                var answer = line?.Trim() ?? "";
                foreach (var (button, which) in new[] { (b.Positive, DialogButtonType.Positive), (b.Negative, DialogButtonType.Negative), (b.Neutral, DialogButtonType.Neutral) })
                {
                    if (button.Text != null && string.Equals(button.Text, answer, StringComparison.OrdinalIgnoreCase))
                    {
                        // The dialog is dismissed before the button's handler runs, whereas
                        // Android calls the click listener first and dismisses afterwards.
                        _dialog.Dismiss();
                        button.Handler?.Invoke(_dialog, new DialogClickEventArgs((int)which));
                        return;
                    }
                }

                if (b.Cancelable && answer.Equals("cancel", StringComparison.OrdinalIgnoreCase))
                {
                    _dialog.Cancel();
                }
            }

            internal override void Back()
            {
                if (_dialog._builder.Cancelable)
                {
                    _dialog.Cancel();
                }
            }
        }

        public class Builder : Java.Lang.Object
        {
            internal string Title;
            internal string Message;
            internal bool Cancelable = true;
            internal (string Text, EventHandler<DialogClickEventArgs> Handler) Positive;
            internal (string Text, EventHandler<DialogClickEventArgs> Handler) Negative;
            /// <summary>
            /// Neutral is never set, because this Builder has no SetNeutralButton, unlike
            /// Android's; a neutral button therefore never shows or answers.
            /// </summary>
            internal (string Text, EventHandler<DialogClickEventArgs> Handler) Neutral;

            public Builder(Context context)
            {
                Context = context;
            }

            public Context Context { get; }

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                Positive = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                Negative = (text, handler);
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                Cancelable = cancelable;
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(this);
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

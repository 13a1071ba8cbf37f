// Stand-in for Acr.UserDialogs' UserDialogs: dialogs held open until the host answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Entry point of the dialogs. Each dialog becomes an open item (Open is the newest) until it
    /// is answered; the loading dialog's text is LoadingText.
    /// </summary>
    public static class UserDialogs
    {
        private static readonly object Sync = new object();
        private static readonly List<OpenDialog> Items = new List<OpenDialog>();
        private static ProgressDialog _loading;

        /// <summary>
        /// Unlike Acr.UserDialogs on Android, whose Instance throws until Init has been given an
        /// activity or application, this stub builds the instance up front, so Instance works
        /// whether or not Init is called.
        /// </summary>
        public static IUserDialogs Instance { get; } = new UserDialogsImpl();

        /// <summary>
        /// Android binds the dialogs to the activity; headless there is nothing to bind.
        /// </summary>
        public static void Init(object activity)
        {
        }

        /// <summary>
        /// The newest open dialog, or null.
        /// </summary>
        public static OpenDialog Open
        {
            get
            {
                lock (Sync)
                {
                    return Items.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// The shown loading dialog's title ("" when it has none), or null when none is shown.
        /// </summary>
        public static string LoadingText
        {
            get
            {
                lock (Sync)
                {
                    return _loading == null ? null : _loading.Title ?? string.Empty;
                }
            }
        }

        internal static void Add(OpenDialog dialog)
        {
            lock (Sync)
            {
                Items.Add(dialog);
            }
        }

        internal static bool Close(OpenDialog dialog)
        {
            lock (Sync)
            {
                return Items.Remove(dialog);
            }
        }

        internal static void ShowLoading(ProgressDialog dialog)
        {
            lock (Sync)
            {
                _loading = dialog;
            }
        }

        internal static void HideLoading(ProgressDialog dialog)
        {
            lock (Sync)
            {
                if (dialog == null || _loading == dialog)
                {
                    _loading = null;
                }
            }
        }

        internal static ProgressDialog CurrentLoading
        {
            get
            {
                lock (Sync)
                {
                    return _loading;
                }
            }
        }
    }

    internal sealed class UserDialogsImpl : IUserDialogs
    {
        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            string ok = okText ?? "OK";
            var result = new TaskCompletionSource<bool>();
            UserDialogs.Add(new OpenDialog("Alert", title, message, new[] { ok }, null, line =>
                OpenDialog.Matches(line, ok) || OpenDialog.Matches(line, "cancel")
                    ? () => result.TrySetResult(true)
                    : (Action)null));
            return result.Task;
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "")
        {
            string ok = okText ?? "OK";
            string cancel = cancelText ?? "Cancel";
            var result = new TaskCompletionSource<PromptResult>();
            UserDialogs.Add(new OpenDialog("Prompt", title, message, new[] { ok, cancel }, placeholder ?? string.Empty, line =>
                OpenDialog.Matches(line, cancel) || OpenDialog.Matches(line, "cancel")
                    ? () => result.TrySetResult(new PromptResult(false, string.Empty))
                    : (Action)(() => result.TrySetResult(new PromptResult(true, line)))));
            return result.Task;
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            List<ActionSheetOption> options = (config.Options ?? new List<ActionSheetOption>()).Where(o => o != null).ToList();
            var buttons = options.Select(o => o.Text).ToList();
            string cancel = config.Cancel?.Text;
            if (cancel != null)
            {
                buttons.Add(cancel);
            }

            OpenDialog dialog = new OpenDialog("Action sheet", null, null, buttons, null, line =>
            {
                ActionSheetOption chosen = options.FirstOrDefault(o => OpenDialog.Matches(line, o.Text));
                if (chosen != null)
                {
                    return () => chosen.Action?.Invoke();
                }

                if (OpenDialog.Matches(line, cancel) || OpenDialog.Matches(line, "cancel"))
                {
                    return () => config.Cancel?.Action?.Invoke();
                }

                return null;
            });
            UserDialogs.Add(dialog);
            return new Closer(() => UserDialogs.Close(dialog));
        }

        public void ShowLoading(string title = null)
        {
            ProgressDialog shown = UserDialogs.CurrentLoading;
            if (shown != null)
            {
                shown.Title = title;
                return;
            }

            new ProgressDialog(title).Show();
        }

        public void HideLoading()
        {
            UserDialogs.HideLoading(null);
        }

        public IProgressDialog Loading(string title = null)
        {
            var dialog = new ProgressDialog(title);
            dialog.Show();
            return dialog;
        }

        private sealed class Closer : IDisposable
        {
            private readonly Action _close;

            public Closer(Action close)
            {
                _close = close;
            }

            public void Dispose()
            {
                _close();
            }
        }
    }

    internal sealed class ProgressDialog : IProgressDialog
    {
        public ProgressDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

        public void Show()
        {
            UserDialogs.ShowLoading(this);
        }

        public void Hide()
        {
            UserDialogs.HideLoading(this);
        }

        public void Dispose()
        {
            Hide();
        }
    }
}

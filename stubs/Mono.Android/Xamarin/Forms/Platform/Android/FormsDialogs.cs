// Stand-in for Mono.Android: Xamarin.Forms' DisplayAlert and DisplayActionSheet as DeviceHost open items.
using System;
using System.Linq;
using System.Text;
using Xamarin.Forms.Internals;
using DeviceHost = Android.App.DeviceHost;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Answered with the accept text (true) or the cancel text or "cancel" (false).
    /// </summary>
    internal sealed class FormsAlertItem : DeviceHost.OpenItem
    {
        readonly AlertArguments _arguments;

        public FormsAlertItem(AlertArguments arguments)
        {
            _arguments = arguments;
        }

        public override string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine("Alert: " + _arguments.Title);
            if (!string.IsNullOrEmpty(_arguments.Message))
            {
                text.AppendLine(_arguments.Message);
            }

            text.Append("Buttons:");
            if (_arguments.Cancel != null)
            {
                text.Append(" [" + _arguments.Cancel + "]");
            }

            if (_arguments.Accept != null)
            {
                text.Append(" [" + _arguments.Accept + "]");
            }

            return text.ToString();
        }

        /// <summary>
        /// Unlike Forms on Android, which shows a dialog, the alert is answered with a typed line,
        /// compared trimmed and ignoring case; the accept text is checked first, so it wins when it
        /// equals the cancel text, and a line that matches no button leaves the alert open.
        /// </summary>
        public override void Answer(string line)
        {
            var answer = line?.Trim() ?? "";
            if (_arguments.Accept != null && answer.Equals(_arguments.Accept, StringComparison.OrdinalIgnoreCase))
            {
                Close(true);
            }
            else if ((_arguments.Cancel != null && answer.Equals(_arguments.Cancel, StringComparison.OrdinalIgnoreCase))
                || answer.Equals("cancel", StringComparison.OrdinalIgnoreCase))
            {
                Close(false);
            }
        }

        internal override void Back()
        {
            Close(false);
        }

        void Close(bool result)
        {
            DeviceHost.RemoveItem(this);
            _arguments.SetResult(result);
        }
    }

    /// <summary>
    /// Answered with an option's text, which becomes the result; "cancel" gives the cancel text.
    /// </summary>
    internal sealed class FormsActionSheetItem : DeviceHost.OpenItem
    {
        readonly ActionSheetArguments _arguments;

        public FormsActionSheetItem(ActionSheetArguments arguments)
        {
            _arguments = arguments;
        }

        public override string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine("Action sheet: " + _arguments.Title);
            text.Append("Options:");
            foreach (var option in Options())
            {
                text.Append(" [" + option + "]");
            }

            return text.ToString();
        }

        /// <summary>
        /// Unlike Forms on Android, which shows a dialog, the sheet is answered with a typed line;
        /// the first option equal to it, ignoring case, becomes the result, and any other line than
        /// "cancel" leaves the sheet open.
        /// </summary>
        public override void Answer(string line)
        {
            var answer = line?.Trim() ?? "";
            var option = Options().FirstOrDefault(o => o.Equals(answer, StringComparison.OrdinalIgnoreCase));
            if (option != null)
            {
                Close(option);
            }
            else if (answer.Equals("cancel", StringComparison.OrdinalIgnoreCase))
            {
                Close(_arguments.Cancel);
            }
        }

        internal override void Back()
        {
            Close(_arguments.Cancel);
        }

        string[] Options()
        {
            var options = (_arguments.Buttons ?? Enumerable.Empty<string>()).ToList();
            if (_arguments.Destruction != null)
            {
                options.Add(_arguments.Destruction);
            }

            if (_arguments.Cancel != null)
            {
                options.Add(_arguments.Cancel);
            }

            return options.Where(o => o != null).ToArray();
        }

        void Close(string result)
        {
            DeviceHost.RemoveItem(this);
            _arguments.SetResult(result);
        }
    }
}

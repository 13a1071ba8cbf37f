// Stand-in for an Acr.UserDialogs dialog on screen: what the host shows and answers.
using System;
using System.Collections.Generic;
using System.Text;

namespace Acr.UserDialogs
{
    /// <summary>
    /// One open alert, confirm, prompt or action sheet. Answer closes it and completes the task
    /// its caller awaits; an answer that matches none of its buttons leaves it open.
    /// </summary>
    public sealed class OpenDialog
    {
        private readonly string _kind;
        private readonly string _title;
        private readonly string _message;
        private readonly IReadOnlyList<string> _buttons;
        private readonly string _placeholder;
        private readonly Func<string, Action> _answer;

        internal OpenDialog(string kind, string title, string message, IReadOnlyList<string> buttons, string placeholder, Func<string, Action> answer)
        {
            _kind = kind;
            _title = title;
            _message = message;
            _buttons = buttons;
            _placeholder = placeholder;
            _answer = answer;
        }

        /// <summary>
        /// The kind (Alert, Prompt, Action sheet) and title, the message, the entry's
        /// placeholder for a prompt, and the buttons or options in order.
        /// </summary>
        public string Describe()
        {
            var text = new StringBuilder();
            text.Append(_kind);
            if (!string.IsNullOrEmpty(_title))
            {
                text.Append(": ").Append(_title);
            }

            text.AppendLine();
            if (!string.IsNullOrEmpty(_message))
            {
                text.AppendLine(_message);
            }

            if (_placeholder != null)
            {
                text.AppendLine($"Entry: ({_placeholder})");
            }

            text.Append("Buttons:");
            foreach (string button in _buttons)
            {
                text.Append(" [").Append(button).Append(']');
            }

            return text.ToString();
        }

        /// <summary>
        /// A button or option text (case-insensitive), `cancel` to cancel, or for a prompt the
        /// typed text.
        /// </summary>
        public void Answer(string line)
        {
            Action complete = _answer(line ?? string.Empty);
            if (complete == null || !UserDialogs.Close(this))
            {
                return;
            }

            complete();
        }

        internal static bool Matches(string line, string text)
        {
            return text != null && string.Equals(line.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}

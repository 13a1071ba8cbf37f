// Stand-in for Acr.UserDialogs' results, action sheet settings and progress dialog.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        /// <summary>
        /// True when the OK button was chosen, false when the prompt was cancelled.
        /// </summary>
        public bool Ok { get; }

        public string Text { get; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string itemIcon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = itemIcon;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        /// <summary>
        /// Android shows the sheet from the bottom of the screen; headless it changes nothing.
        /// </summary>
        public bool UseBottomSheet { get; set; }

        /// <summary>
        /// The cancel button; answering `cancel` runs its action.
        /// </summary>
        public ActionSheetOption Cancel { get; set; }

        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
    }

    /// <summary>
    /// A loading dialog; while shown, its title is UserDialogs.LoadingText.
    /// </summary>
    public interface IProgressDialog : IDisposable
    {
        void Hide();
    }
}

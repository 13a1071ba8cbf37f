// Stand-in for Acr.UserDialogs' IUserDialogs: the dialogs the app shows.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        /// <summary>
        /// Shows a message with one button; completes when it is answered.
        /// </summary>
        Task AlertAsync(string message, string title = null, string okText = null);

        /// <summary>
        /// Asks for a line of text; Ok is false when cancelled.
        /// </summary>
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "");

        /// <summary>
        /// Shows a list of options; answering runs the chosen option's action. Disposing the result
        /// closes the sheet unanswered.
        /// </summary>
        IDisposable ActionSheet(ActionSheetConfig config);

        /// <summary>
        /// Shows the loading dialog (or changes its title when one is shown).
        /// </summary>
        void ShowLoading(string title = null);

        void HideLoading();

        /// <summary>
        /// Shows a loading dialog and gives it to the caller, who hides or disposes it.
        /// </summary>
        IProgressDialog Loading(string title = null);
    }
}

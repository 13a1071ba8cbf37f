/*
 * Declares a dialog with a positive and an optional negative button that returns a boolean;
 * Android sets Context to MainActivity.
 */
using System.Threading.Tasks;

namespace ObriMex.Services
{
    public interface IMessageDialogService
    {
        bool IsShowing { get; set; }

        object Context { get; set; }

        Task<bool> Show(string message, string title, string positiveButtonText, string optionalNegativeButtonText = null);
    }
}

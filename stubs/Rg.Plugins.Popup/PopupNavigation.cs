// Stand-in for Rg.Plugins.Popup's PopupNavigation: the stack of shown popup pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Shows popup pages above the app: the last of PopupStack is on top.
    /// </summary>
    public sealed class PopupNavigation
    {
        private readonly object _sync = new object();
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        private PopupNavigation()
        {
        }

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_sync)
                {
                    return _stack.ToArray();
                }
            }
        }

        /// <summary>
        /// Puts the page on top of the stack; it then appears.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            lock (_sync)
            {
                if (_stack.Contains(page))
                {
                    throw new InvalidOperationException("The popup page is already shown.");
                }

                _stack.Add(page);
            }

            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes the top page off the stack; it then disappears. Throws when no popup is shown.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_sync)
            {
                page = _stack.LastOrDefault();
                if (page == null)
                {
                    throw new InvalidOperationException("No popup page is shown.");
                }

                _stack.RemoveAt(_stack.Count - 1);
            }

            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}

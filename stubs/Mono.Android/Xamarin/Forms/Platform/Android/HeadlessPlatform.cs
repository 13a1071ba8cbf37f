// Stand-in for Mono.Android: keeps Forms pages' Appearing/Disappearing as the Android platform would, without renderers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Forms 5 does not itself send Appearing on NavigationPage push/pop nor when MainPage changes
    /// (the renderers do), but Page.SendAppearing/SendDisappearing on a NavigationPage reach its
    /// current page and are ignored when already in that state. So: while shown, the main page gets
    /// Appearing (Show) and Disappearing (Hide); a new main page swaps in; a push hides the previous
    /// page and shows the pushed one; a pop hides the popped page and shows the new top. Pages get
    /// IsPlatformEnabled so their alerts go out at once.
    /// </summary>
    internal sealed class HeadlessPlatform : IDisposable
    {
        readonly Application _application;
        readonly HashSet<NavigationPage> _navigationPages = new HashSet<NavigationPage>();
        bool _shown;

        public HeadlessPlatform(Application application)
        {
            _application = application;
            _application.PropertyChanging += OnApplicationPropertyChanging;
            _application.PropertyChanged += OnApplicationPropertyChanged;
            _application.DescendantAdded += OnDescendantAdded;
            _application.DescendantRemoved += OnDescendantRemoved;
            AttachTree(_application.MainPage);
        }

        public void Show()
        {
            if (_shown)
            {
                return;
            }

            _shown = true;
            _application.MainPage?.SendAppearing();
        }

        public void Hide()
        {
            if (!_shown)
            {
                return;
            }

            _shown = false;
            _application.MainPage?.SendDisappearing();
        }

        public void Dispose()
        {
            _application.PropertyChanging -= OnApplicationPropertyChanging;
            _application.PropertyChanged -= OnApplicationPropertyChanged;
            _application.DescendantAdded -= OnDescendantAdded;
            _application.DescendantRemoved -= OnDescendantRemoved;
            foreach (var navigationPage in _navigationPages.ToArray())
            {
                Detach(navigationPage);
            }
        }

        void OnApplicationPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) && _shown)
            {
                _application.MainPage?.SendDisappearing();
            }
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                AttachTree(_application.MainPage);
                if (_shown)
                {
                    _application.MainPage?.SendAppearing();
                }
            }
        }

        void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            Attach(e.Element);
        }

        void OnDescendantRemoved(object sender, ElementEventArgs e)
        {
            if (e.Element is NavigationPage navigationPage)
            {
                Detach(navigationPage);
            }
        }

        void AttachTree(Element element)
        {
            if (element == null)
            {
                return;
            }

            Attach(element);
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                AttachTree(child);
            }
        }

        void Attach(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
            }

            if (element is NavigationPage navigationPage && _navigationPages.Add(navigationPage))
            {
                navigationPage.Pushed += OnPushed;
                navigationPage.Popped += OnPopped;
                navigationPage.PoppedToRoot += OnPoppedToRoot;
            }
        }

        void Detach(NavigationPage navigationPage)
        {
            if (_navigationPages.Remove(navigationPage))
            {
                navigationPage.Pushed -= OnPushed;
                navigationPage.Popped -= OnPopped;
                navigationPage.PoppedToRoot -= OnPoppedToRoot;
            }
        }

        void OnPushed(object sender, NavigationEventArgs e)
        {
            var navigationPage = (NavigationPage)sender;
            if (!OnScreen(navigationPage))
            {
                return;
            }

            var stack = navigationPage.Navigation.NavigationStack;
            if (stack.Count >= 2)
            {
                stack[stack.Count - 2].SendDisappearing();
            }

            e.Page.SendAppearing();
        }

        void OnPopped(object sender, NavigationEventArgs e)
        {
            var navigationPage = (NavigationPage)sender;
            if (!OnScreen(navigationPage))
            {
                return;
            }

            e.Page.SendDisappearing();
            navigationPage.CurrentPage?.SendAppearing();
        }

        void OnPoppedToRoot(object sender, NavigationEventArgs e)
        {
            var navigationPage = (NavigationPage)sender;
            if (!OnScreen(navigationPage))
            {
                return;
            }

            if (e is PoppedToRootEventArgs popped)
            {
                foreach (var page in popped.PoppedPages)
                {
                    page.SendDisappearing();
                }
            }

            navigationPage.CurrentPage?.SendAppearing();
        }

        /// <summary>
        /// The page is the main page, or the current page of a container on screen.
        /// </summary>
        bool OnScreen(Page page)
        {
            if (!_shown)
            {
                return false;
            }

            for (var shown = _application.MainPage; shown != null; shown = (shown as IPageContainer<Page>)?.CurrentPage)
            {
                if (shown == page)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

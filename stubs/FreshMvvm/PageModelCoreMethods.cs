// Stand-in for FreshMvvm's PageModelCoreMethods: navigation through Forms' own navigation stack.
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// Navigates from one page model's page, through the navigation page that holds it (or the
    /// page's own Navigation when there is none).
    /// </summary>
    internal class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page _currentPage;
        private readonly FreshBasePageModel _currentPageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            _currentPage = currentPage;
            _currentPageModel = pageModel;
        }

        public async Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            INavigation navigation = GetNavigation();
            Page page = FreshPageModelResolver.ResolvePageModel<T>(data);
            if (modal)
            {
                await navigation.PushModalAsync(page, animate);
            }
            else
            {
                await navigation.PushAsync(page, animate);
            }
        }

        public async Task PopPageModel(bool modal = false, bool animate = true)
        {
            INavigation navigation = GetNavigation();
            if (modal)
            {
                await navigation.PopModalAsync(animate);
            }
            else
            {
                await navigation.PopAsync(animate);
            }
        }

        /// <summary>
        /// FreshMvvm passes the data to the PreviousPageModel it recorded at push time; this stub
        /// instead passes it to the page model of whichever page is on top after the pop.
        /// </summary>
        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            INavigation navigation = GetNavigation();
            await PopPageModel(modal, animate);

            // After a modal pop the app's top modal page (or its main page) is on top; otherwise
            // the page now on top of the same navigation stack.
            Page mainPage = Application.Current?.MainPage;
            Page top = modal && mainPage != null
                ? mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage
                : navigation.NavigationStack.LastOrDefault();
            while (top is NavigationPage navigationPage)
            {
                top = navigationPage.CurrentPage;
            }

            if (top?.BindingContext is FreshBasePageModel pageModel)
            {
                pageModel.ReverseInit(data);
            }
        }

        public void RemoveFromNavigation<T>(bool removeAll = false) where T : FreshBasePageModel
        {
            INavigation navigation = GetNavigation();
            foreach (Page page in navigation.NavigationStack.Reverse().ToList())
            {
                if (page.BindingContext is T)
                {
                    navigation.RemovePage(page);
                    if (!removeAll)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// FreshMvvm resolves the navigation service registered under the page model's service
        /// name; this stub uses the nearest NavigationPage among the page's parents.
        /// </summary>
        private INavigation GetNavigation()
        {
            Element element = _currentPage;
            while (element != null && !(element is NavigationPage))
            {
                element = element.Parent;
            }

            return element is NavigationPage navigationPage ? navigationPage.Navigation : _currentPage.Navigation;
        }
    }
}

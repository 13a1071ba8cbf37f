// Stand-in for FreshMvvm's FreshNavigationContainer: the navigation page around the app's pages.
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// A Forms NavigationPage starting on the given page; page models push and pop through it.
    /// </summary>
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page, string navigationServiceName = "DefaultNavigationService") : base(page)
        {
            NavigationServiceName = navigationServiceName;
        }

        public string NavigationServiceName { get; }
    }
}

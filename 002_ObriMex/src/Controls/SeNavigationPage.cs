/*
 * FreshMvvm navigation container that only forwards its root page to the base.
 */
using FreshMvvm;
using Xamarin.Forms;

namespace ObriMex.Controls
{
    public class SeNavigationPage : FreshNavigationContainer
    {
        public SeNavigationPage(Page page) : base(page)
        {
        }
    }
}

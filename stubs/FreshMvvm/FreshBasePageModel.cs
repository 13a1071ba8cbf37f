// Stand-in for FreshMvvm's FreshBasePageModel: the base of every page model.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// A page model bound to one page: it gets its start data through Init, data handed back by a
    /// page above it through ReverseInit, and the page's Appearing and Disappearing events through
    /// ViewIsAppearing and ViewIsDisappearing.
    /// </summary>
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The page this page model is bound to.
        /// </summary>
        public Page CurrentPage { get; set; }

        /// <summary>
        /// Navigation from this page model's page.
        /// </summary>
        public IPageModelCoreMethods CoreMethods { get; set; }

        /// <summary>
        /// Called once the page is made and bound, with the data given to the push.
        /// </summary>
        public virtual void Init(object initData)
        {
        }

        /// <summary>
        /// Called when a page pushed above this one is popped with data.
        /// </summary>
        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WirePage(Page page)
        {
            page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }
}

// Stand-in for FreshMvvm's IPageModelCoreMethods: navigation by page model.
using System.Threading.Tasks;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        /// <summary>
        /// Makes the page for T (see FreshPageModelResolver), gives data to its Init and pushes it.
        /// </summary>
        Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        /// <summary>
        /// Pops the current page.
        /// </summary>
        Task PopPageModel(bool modal = false, bool animate = true);

        /// <summary>
        /// Pops the current page, then gives data to ReverseInit of the page model of the page that
        /// is on top afterwards.
        /// </summary>
        Task PopPageModel(object data, bool modal = false, bool animate = true);

        /// <summary>
        /// Takes the page of a T off the navigation stack (the top-most one, or every one when
        /// removeAll is true).
        /// </summary>
        void RemoveFromNavigation<T>(bool removeAll = false) where T : FreshBasePageModel;
    }
}

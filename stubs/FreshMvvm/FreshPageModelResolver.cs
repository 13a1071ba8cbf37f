// Stand-in for FreshMvvm's FreshPageModelResolver: page model to page by name.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// Finds the page of a page model by name: "PageModel" becomes "Page" in the full type name
    /// (ObriMex.PageModels.TokensPageModel gives ObriMex.Pages.TokensPage), in the page model's
    /// assembly.
    /// </summary>
    public static class FreshPageModelResolver
    {
        /// <summary>
        /// Resolves the page model through FreshIOC (so its constructor gets the registered
        /// services), makes its page, binds the two and calls Init(initData).
        /// </summary>
        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel
        {
            var pageModel = (FreshBasePageModel)FreshIOC.Container.Resolve(typeof(T));

            Type pageModelType = pageModel.GetType();
            string pageName = pageModelType.FullName.Replace("PageModel", "Page");
            Type pageType = pageModelType.Assembly.GetType(pageName);
            if (pageType == null || !typeof(Page).IsAssignableFrom(pageType))
            {
                throw new InvalidOperationException($"No page {pageName} found for page model {pageModelType.FullName}.");
            }

            var page = (Page)Activator.CreateInstance(pageType);
            pageModel.CurrentPage = page;
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.WirePage(page);
            page.BindingContext = pageModel;
            pageModel.Init(initData);
            return page;
        }
    }
}

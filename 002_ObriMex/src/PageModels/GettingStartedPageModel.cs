/*
 * Page model for the getting-started screen; it adds nothing to BasePageModel and only passes its
 * three services to the base constructor.
 */
using ObriMex.Services;
using ObriMex.Theming;

namespace ObriMex.PageModels
{
    public class GettingStartedPageModel : BasePageModel
    {
        public GettingStartedPageModel(IAnalyticsService analyticsService, ITranslationService translationService, IThemeService themeService) : base(analyticsService, translationService, themeService)
        {
        }
    }
}

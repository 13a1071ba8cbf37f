/*
 * Xamarin.Forms about page that takes its page model from the binding context and logs a
 * screen-displayed analytics event each time it appears.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObriMex.PageModels;
using ObriMex.Services;

namespace ObriMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        #region Properties

        /// <summary>
        /// Null until a binding context is set, and whenever that context is not an AboutPageModel.
        /// </summary>
        private AboutPageModel ViewModel { get; set; }

        #endregion

        #region Constructors

        public AboutPage()
        {
            InitializeComponent();
            // Back button is shown only on iOS and hidden on other platforms.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);           
        }
        #endregion

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as AboutPageModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Logging is skipped when no AboutPageModel is bound.
            ViewModel?.LogAnalyticsEvent(AnalyticsEvents.ScreenDisplayed, new Dictionary<string, string>{{"Screen", "AboutPage"}});
        }

        #endregion
    }
}

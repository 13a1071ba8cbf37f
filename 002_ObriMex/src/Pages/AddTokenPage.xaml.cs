/*
 * Code-behind for a Xamarin.Forms page that advances focus to the token entry, keeps its binding
 * context as a typed page model, and logs a screen-displayed analytics event whenever it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObriMex.PageModels;
using System.Collections.Generic;
using ObriMex.Services;

namespace ObriMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTokenPage : ContentPage
    {

        private AddTokenPageModel ViewModel { get; set; }
        public AddTokenPage()
        {
            InitializeComponent();

        }

        void EntryWithNextOption_OnCompleted(object sender, System.EventArgs e)
        {
            TokenEntry.Focus();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as cast leaves ViewModel null when the context is not an AddTokenPageModel, so
            // the analytics call below is skipped.
            ViewModel = BindingContext as AddTokenPageModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.LogAnalyticsEvent(AnalyticsEvents.ScreenDisplayed, new Dictionary<string, string>() { { "Screen", "AddTokenPage" } });
        }
    }
}

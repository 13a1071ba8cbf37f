/*
 * Page code-behind that caches its binding context as a page model and logs a screen-displayed
 * analytics event on each appearance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObriMex.PageModels;
using ObriMex.Services;
using Xamarin.CommunityToolkit.UI.Views;

namespace ObriMex.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LogsPage : ContentPage
	{
		LogsPageModel ViewModel { get; set; }
		public LogsPage()
		{
			InitializeComponent();
			// The back button shows only on iOS.
			NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// This is null when the context is another type, and OnAppearing then skips the event.
			ViewModel = BindingContext as LogsPageModel;
		}



		protected override void OnAppearing()
		{
			base.OnAppearing();
			ViewModel?.LogAnalyticsEvent(AnalyticsEvents.ScreenDisplayed, new Dictionary<string, string> { { "Screen", "LogsPage" } });
		}
	}
}

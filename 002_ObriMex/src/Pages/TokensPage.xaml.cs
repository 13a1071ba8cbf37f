/*
 * Shows the token list and ties expiry of unlocked tokens to the page lifecycle. While the page is
 * shown, OnBackgrounded is registered on App.AppBackgrounded, and appearing runs the expire
 * command if App.ShouldExpireUnlockedTokens is set. Every path clears that flag before executing
 * the command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using ZXing;
using ZXing.QrCode;
using ObriMex.CustomRenderers;
using ObriMex.PageModels;
using ObriMex.Pages.Common;
using ObriMex.Services;
using Xamarin.Essentials;
using Plugin.SimpleLogger;

namespace ObriMex.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TokensPage : ContentPage
	{
		public TokensPageModel ViewModel { get; set; }

		public static ListView RootTokenList { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
			// This is null when the context is not a TokensPageModel, so every later call is
			// null-conditional.
			ViewModel = BindingContext as TokensPageModel;
        }

		public TokensPage()
        {
			InitializeComponent();
			// A static reference, so the most recently constructed page's list wins.
			RootTokenList = TokenList;
			TokenList.ItemTemplate = new DataTemplate(() => new ExtendedViewCell
			{
				View = new TokenItem()
			});
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			ViewModel?.LogAnalyticsEvent(AnalyticsEvents.ScreenDisplayed, new Dictionary<string, string> { { "Screen", "TokensPage" } });
			ViewModel?.PasscodeDisplaySync();
			if (App.ShouldExpireUnlockedTokens)
			{
				App.ShouldExpireUnlockedTokens = false;
				ViewModel?.ExpireUnlockedTokensCommand?.Execute(null);
			}
			App.AppBackgrounded = OnBackgrounded;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Only on iOS does leaving the page expire unlocked tokens at once.
			if (Device.RuntimePlatform == Device.iOS)
			{
				App.ShouldExpireUnlockedTokens = false;
				ViewModel?.ExpireUnlockedTokensCommand?.Execute(null);
			}
			// Unregisters the callback, so OnBackgrounded is only hooked while the page is shown.
			App.AppBackgrounded = null;
		}

		private void OnBackgrounded()
		{
			App.ShouldExpireUnlockedTokens = false;
			ViewModel?.ExpireUnlockedTokensCommand?.Execute(null);
		}
	}
}

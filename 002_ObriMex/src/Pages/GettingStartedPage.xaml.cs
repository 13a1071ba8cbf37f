/*
 * Code-behind for a getting-started screen that shows a localized step-3 instruction with the
 * option name in bold. When the binding context changes, the page keeps it as its view model and
 * rebuilds that text from two translated strings. Each time the page appears, it logs a
 * screen-displayed analytics event through the same view model.
 */
using System;
using System.Collections.Generic;
using ObriMex.PageModels;
using ObriMex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObriMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GettingStartedPage : ContentPage
    {
        private GettingStartedPageModel ViewModel { get; set; }

        public GettingStartedPage()
        {
            InitializeComponent();

            // The back button is shown only on iOS; other platforms hide it.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A binding context of any other type leaves ViewModel null, which makes the text
            // builder and the analytics logging do nothing.
            ViewModel = BindingContext as GettingStartedPageModel;
            // Runs after the assignment because it reads ViewModel.
            SetStep3FormattedText();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel?.LogAnalyticsEvent(AnalyticsEvents.ScreenDisplayed, new Dictionary<string, string> { { "Screen", "GettingStartedPage" } });
        }

        private void SetStep3FormattedText()
        {
            if (ViewModel == null)
            {
                return;
            }

            var template = ViewModel.TranslationService.Translate("GettingStartedStep3Text");
            var optionName = ViewModel.TranslationService.Translate("GettingStartedStep3TextOptionName");
            try
            {
                // Only the first "{0}" is split out. For "Tap {0} now", before is "Tap " and after
                // (index + 3 skips the three characters) is " now".
                var index = template.IndexOf("{0}", StringComparison.InvariantCultureIgnoreCase);
                if (index >= 0)
                {
                    var before = template.Substring(0, index);
                    var after = template.Substring(index + 3);

                    var formattedString = new FormattedString();
                    formattedString.Spans.Add(new Span { Text = before });
                    // The bold span copies the label's font size.
                    formattedString.Spans.Add(new Span { Text = optionName, FontAttributes = FontAttributes.Bold, FontSize = Step3TextLabel.FontSize });
                    formattedString.Spans.Add(new Span { Text = after });

                    Step3TextLabel.FormattedText = formattedString;
                }
                else
                {
                    Step3TextLabel.Text = string.Format(template, optionName);
                }
            }
            catch
            {
                Step3TextLabel.Text = string.Format(template, optionName);
            }
        }
    }
}

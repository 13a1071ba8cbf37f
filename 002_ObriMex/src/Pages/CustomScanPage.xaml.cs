/*
 * Runs a ZXing scanner page whose overlay flash button and labels get the bold font and translated
 * text once a CustomScanPageModel arrives as binding context. Each scan result is checked with
 * QrResultParser on the main thread. Text that fails the check is logged, shown as a translated
 * message and the page is closed. Text that passes goes to the view model's OnScanFinishedAsync,
 * as does text submitted from the entry field. ViewModel is set only in OnBindingContextChanged,
 * and the submit and debug handlers use it without a null check.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using ObriMex.Core;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.PageModels;
using ObriMex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

#endregion

namespace ObriMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomScanPage : ContentPage
    {
        /// <summary>
        /// Counts taps on the debug control; it goes back to zero once five taps have been counted.
        /// </summary>
        private int _numberofDebugTaps;

        private CustomScanPageModel ViewModel { get; set; }

        public CustomScanPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The cast throws if the binding context is some other type, while a null context
            // leaves ViewModel null and skips all overlay styling.
            ViewModel = (CustomScanPageModel) BindingContext;

            if (ViewModel != null)
            {
                //Set default flash button to appear like it matches other app icons
                try
                {
                    // The first Button child is treated as the flash button; each styling step has
                    // its own empty catch, so a missing resource or failed cast skips only that
                    // step.
                    var flashButton = overlay.Children.FirstOrDefault(c => c is Button);

                    if (flashButton != null)
                    {
                        // BoldFont is stored as OnPlatform<string>, which converts to the current
                        // platform's family.
                        var font = (OnPlatform<string>)Application.Current.Resources["BoldFont"];
                        ((Button) flashButton).FontFamily = font;
                        flashButton.Margin = new Thickness(0, 20, 20, 0);
                    }

                }
                catch { }

                //Add custom scan text
                try
                {
                    // The first Label gets the top text and the last Label gets the bottom text;
                    // with a single label both pick the same one, and the bottom text wins because
                    // it is set later.
                    var topLabel = overlay.Children.FirstOrDefault(c => c is Label);

                    if (topLabel != null)
                    {
                        var font = (OnPlatform<string>)Application.Current.Resources["BoldFont"];
                        ((Label)topLabel).FontFamily = font;
                        ((Label) topLabel).Text = ViewModel.TranslationService.Translate("ScanScreenTopText");
                    }

                }
                catch { }

                //Add custom scan text
                try
                {
                    var bottomLabel = overlay.Children.LastOrDefault(c => c is Label);

                    if (bottomLabel != null)
                    {
                        var font = (OnPlatform<string>)Application.Current.Resources["BoldFont"];
                        ((Label)bottomLabel).FontFamily = font;
                        ((Label) bottomLabel).Text = ViewModel.TranslationService.Translate("ScanScreenBottomText");
                    }
                }
                catch
                {}
            }
        }
        
        //Zxing picked up a scanned code
        private void Zxing_OnScanResult(Result result)
        {
            // The scanner view and the message overlay are touched inside this callback, so the
            // work is posted to the main thread.
            Device.BeginInvokeOnMainThread(async() =>
            {
                //Temporarily stop scanning while confirm dialog is active
                zxing.IsAnalyzing = false;

                // Only whether parsing succeeds matters here, since the parsed value is discarded;
                // analysis is not switched back on in either branch.
                if (!QrResultParser.TryParse(result.Text, out _))
                {
                    ViewModel?.LogAnalyticsEvent(AnalyticsEvents.QrCodeScanFailed);
                    Log.Error(result?.Text + " CustomScanPage QR Code scanning failure");

                    await ViewModel?.ShowMessageOverlayAsync(ViewModel.TranslationService.Translate("ScanScreenFailedMessage"),
                        ViewModel.TranslationService.Translate("ScanScreenFailedTitle"),
                        ViewModel.TranslationService.Translate("OkText"), "");

                    // Closing waits until the message task has completed.
                    await ViewModel.Close();
                    
                    return;
                }

                await ViewModel.OnScanFinishedAsync(result.Text);
            });
        }

        private void Overlay_FlashButtonClicked(Button sender, EventArgs e)
        {
            try
            {
                // If toggling throws, for example on a device with no torch, the error is logged
                // and the torch state stays as it was.
                zxing.IsTorchOn = !zxing.IsTorchOn;
            }
            catch (Exception ex)
            {
                Log.Error("CustomeScanPage Failure to turn the torch on, device may not have one", ex);
            }
        }

        private async void Submit_Clicked(object sender, EventArgs e)
        {
            // Typed text is passed on without the QrResultParser check that scanned text gets.
            await ViewModel.OnScanFinishedAsync(entry.Text);
        }

        private void Debug_Clicked(object sender, EventArgs e)
        {
            _numberofDebugTaps++;

            // Taps one to four only count; the fifth sets CustomCodeEntry and resets the count, so
            // setting it again takes another five taps.
            if (_numberofDebugTaps < 5)
            {
                return;
            }

            ViewModel.CustomCodeEntry = true;
            _numberofDebugTaps = 0;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Logs a screen-display event tagged with this page's name every time the page
            // appears.
            ViewModel?.LogAnalyticsEvent(AnalyticsEvents.ScreenDisplayed, new Dictionary<string, string> { { "Screen", "CustomScanPage" } });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}

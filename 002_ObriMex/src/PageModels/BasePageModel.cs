/*
 * Shared base for the app's page models: analytics and error logging, a back command, the theme
 * logo, and a message overlay that pages bind to. The overlay's state lives in one
 * OverlayMessageOptions object. ShowMessageOverlay fills it, HideMessageOverlay resets it, and
 * each then raises MessageOverlay changed so bindings re-read it. ShowMessageOverlayAsync
 * completes only after the positive or negative overlay command cancels the current cancellation
 * source, and returns which one was pressed. The logo is loaded at construction and again on each
 * ThemeUpdated message from IThemeService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ObriMex.Core;
using ObriMex.Helpers;
using ObriMex.Services;
using ObriMex.Theming;
using Xamarin.Forms;

namespace ObriMex.PageModels
{
    public class BasePageModel : FreshMvvm.FreshBasePageModel
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly IThemeService _themeService;
        private bool _isMessageOverlayVisible;
        private ImageSource _logoImageSource;
        private OverlayMessageOptions _messageOverlay;
        /// <summary>
        /// Set by the overlay commands just before they cancel and read by the waiting task once it
        /// sees the cancellation: true for positive, false for negative.
        /// </summary>
        private bool _overlayResponse;

        public ITranslationService TranslationService { get; }
        public bool IsMessageOverlayVisible
        {
            get => _isMessageOverlayVisible;
            set
            {
                _isMessageOverlayVisible = value;
                RaisePropertyChanged("IsMessageOverlayVisible");
            }
        }
        public ImageSource LogoImageSource
        {
            get => _logoImageSource;
            set
            {
                _logoImageSource = value;
                RaisePropertyChanged("LogoImageSource");
            }
        }
        public OverlayMessageOptions MessageOverlay
        {
            get => _messageOverlay;
            set
            {
                // A null assignment is replaced by an empty options object so the overlay methods
                // can dereference it. The separate visibility flag follows IsVisible of the new
                // object.
                _messageOverlay = value ?? new OverlayMessageOptions();
                IsMessageOverlayVisible = _messageOverlay.IsVisible;
                RaisePropertyChanged("MessageOverlay");
            }
        }
        public BasePageModel(IAnalyticsService analyticsService, ITranslationService translationService, IThemeService themeService)
        {
            _analyticsService = analyticsService;
            TranslationService = translationService;
            _themeService = themeService;
            MessageOverlay = new OverlayMessageOptions();
            // SetLogoSource is started without being awaited; the logo is assigned later on the
            // main thread.
            SetLogoSource();

            // Re-runs SetLogoSource on each ThemeUpdated message so the logo follows theme
            // changes.
            MessagingCenter.Subscribe<IThemeService>(
                this,
                "ThemeUpdated",
                (IThemeService sender) => SetLogoSource());
        }

        public void LogAnalyticsEvent(AnalyticsEvents name, IDictionary<string, string> properties = null)
        {
            // When no analytics service was injected, the event is dropped.
            _analyticsService?.TrackEvent(name, properties);
        }

        public void LogError(Exception e, IDictionary<string, string> properties = null)
        {
            try
            {
                // Properties are written as comma-separated key:value pairs, e.g. {a:1, b:2} gives
                // "a:1,b:2". If properties is null, Select throws and the catch logs only the
                // exception message.
                Log.Error(string.Join(",", properties.Select((p) => p.Key + ":" + p.Value)), e.Message, e);
            }
            catch
            {
                Log.Error(e.Message, e);
            }
        }
        public ICommand BackNavigationCommand => new Command(async () =>
        {
            await CoreMethods.PopPageModel(false);
        });

        public void ShowMessageLoadingOverlay(string message, string title = "")
        {
            // Both button texts are empty, so the loading overlay shows no buttons.
            ShowMessageOverlay(message, title, true, "", "");
        }

        public ICommand OnPositiveOverlayCommand => new Command(() =>
        {
            // The response is stored before Cancel so the waiting task reads this value and not
            // the previous one.
            _overlayResponse = true;
            CancelMessageTokenSource?.Cancel();
            HideMessageOverlay();
        });

        public ICommand OnNegativeOverlayCommand => new Command(() =>
        {
            _overlayResponse = false;
            CancelMessageTokenSource?.Cancel();
            HideMessageOverlay();
        });

        CancellationTokenSource CancelMessageTokenSource { get; set; }
        public Task<bool> ShowMessageOverlayAsync(string message, string title = "", string positiveText = "Ok", string negativeText = "", bool showLoader = false)
        {
            // Each call replaces the source, and the overlay commands cancel whichever source is
            // current at that moment.
            CancelMessageTokenSource = new CancellationTokenSource();
            return Task.Run<bool>(() =>
            {
                // The overlay's bound properties change on the UI thread; this one only waits.
                Device.BeginInvokeOnMainThread(() => ShowMessageOverlay(message, title, showLoader, positiveText, negativeText));
                while (!CancelMessageTokenSource.IsCancellationRequested) ;
                // Reached once one of the overlay commands has cancelled the source; the result is
                // the response that command stored.
                return _overlayResponse;
            });
        }
        public void ShowMessageOverlay(string message, string title = "", bool showLoader = false, string positiveText = "", string negativeText = "")
        {
            if (MessageOverlay == null)
            {
                MessageOverlay = new OverlayMessageOptions();
            }
            // A button shows only when its text has non-whitespace content. For example, the async
            // default "Ok" shows a positive button, while the default "" hides the negative one.
            MessageOverlay.ShowPositiveButton = !string.IsNullOrWhiteSpace(positiveText);
            MessageOverlay.PositiveText = positiveText;
            MessageOverlay.ShowNegativeButton = !string.IsNullOrWhiteSpace(negativeText);
            MessageOverlay.NegativeText = negativeText;
            MessageOverlay.IsVisible = true;
            MessageOverlay.ShowLoading = showLoader;
            MessageOverlay.Message = message;
            MessageOverlay.Title = title;
            IsMessageOverlayVisible = true;
            // OverlayMessageOptions raises no change events of its own, so this notification is
            // what makes bound views pick up the new values.
            RaisePropertyChanged("MessageOverlay");
        }
        public void HideMessageOverlay()
        {
            MessageOverlay.ShowPositiveButton = false;
            MessageOverlay.PositiveText = "";
            MessageOverlay.ShowNegativeButton = false;
            MessageOverlay.NegativeText = "";
            MessageOverlay.IsVisible = false;
            MessageOverlay.ShowLoading = false;
            MessageOverlay.Message = "";
            MessageOverlay.Title = "";
            // CheckCode is cleared here and never set by ShowMessageOverlay, so callers set it
            // before each show and it lasts for one overlay.
            MessageOverlay.CheckCode = "";
            MessageOverlay.ShowCheckCode = false;
            IsMessageOverlayVisible = false;
            RaisePropertyChanged("MessageOverlay");
        }

        private async Task SetLogoSource()
        {
            ImageSource logoSource = null;
            // Without a current theme, no image load is tried and the bundled logo is used.
            if(_themeService.CurrentTheme != null)
            {
                try
                {
                    logoSource = await _themeService.GetImage(_themeService.CurrentTheme?.LorviLinUrl, ThemeParser.LogoKey);
                }
                catch (Exception e)
                {
                    // Exceptions that ShouldIgnoreForLogging marks are dropped silently and others
                    // are logged; in both cases the fallback logo below follows.
                    if (!e.ShouldIgnoreForLogging())
                    {
                        Log.Error("Failed to set Logo", e);
                    }
                }
            }

            // Covers three cases: no theme, a failed load, and a null result from GetImage.
            if (logoSource == null)
            {
                logoSource = ImageSource.FromFile("LorviLin_Logo_White_Dark_Blue.png");
            }

            // set the image source on the main thread since its linked to the view
            Device.BeginInvokeOnMainThread(() => {
                LogoImageSource = logoSource;
            });
        }
    }
}

// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay: the texts and flash button over the scanner.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

    /// <summary>
    /// A grid holding, in this order, a top label, the flash button (shown when ShowFlashButton is
    /// on) and a bottom label; the page sets the labels' texts.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false,
                propertyChanged: (bindable, oldValue, newValue) => ((ZXingDefaultOverlay)bindable)._flash.IsVisible = (bool)newValue);

        private readonly Button _flash;

        public ZXingDefaultOverlay()
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var top = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, AutomationId = "zxingDefaultOverlay_TopTextLabel" };
            Children.Add(top, 0, 0);

            _flash = new Button { Text = "Flash", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, IsVisible = false, AutomationId = "zxingDefaultOverlay_FlashButton" };
            _flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(_flash, e);
            Children.Add(_flash, 0, 0);

            var bottom = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, AutomationId = "zxingDefaultOverlay_BottomTextLabel" };
            Children.Add(bottom, 0, 2);
        }

        public event FlashButtonClickedDelegate FlashButtonClicked;

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }
    }
}

// Stand-in for Plugin.CrossPlatformTintedImage's TintedImage: an image drawn in one colour.
using Xamarin.Forms;

namespace Plugin.CrossPlatformTintedImage.Abstractions
{
    /// <summary>
    /// An image whose opaque pixels take TintColor (no tint while it is Color.Default).
    /// </summary>
    public class TintedImage : Image
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Default);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}

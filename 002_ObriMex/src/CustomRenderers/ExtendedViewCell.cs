/*
 * ViewCell with a bindable selected-background colour that falls back to an application resource
 * while unset.
 */
using Xamarin.Forms;

namespace ObriMex.CustomRenderers
{
    public class ExtendedViewCell : ViewCell
    {
        public Color SelectedBackgroundColor
        {
            // A cell without its own colour reads the app-wide "BackgroundColor" resource.
            get { return IsSet(SelectedBackgroundColorProperty) ? (Color)GetValue(SelectedBackgroundColorProperty) : (Color)Application.Current.Resources["BackgroundColor"]; }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
        /// <summary>
        /// The Color.Default default is never returned by the getter, because IsSet stays false
        /// until a value is assigned.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExtendedViewCell), Color.Default);
    }
}

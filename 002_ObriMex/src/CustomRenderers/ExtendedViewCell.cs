using Xamarin.Forms;

namespace ObriMex.CustomRenderers
{
    public class ExtendedViewCell : ViewCell
    {
        public Color SelectedBackgroundColor
        {
            // The getter always reads the app-wide "BackgroundColor" resource, so a value set here
            // is stored but never read back.
            get { return (Color)Application.Current.Resources["BackgroundColor"]; }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
        /// <summary>
        /// Default is Color.Default when no colour is bound.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExtendedViewCell), Color.Default);
    }
}

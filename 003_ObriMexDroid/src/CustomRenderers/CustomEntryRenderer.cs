/*
 * Gives every Xamarin.Forms Entry on Android the normal drawable as its background and centres its
 * text both horizontally and vertically. The styling is applied once per new native control, and
 * only after the base renderer has created that control.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.Content;
using ObriMex.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]
namespace ObriMex.Droid.CustomRenderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {

                Control.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.normal);
                Control.TextAlignment = Android.Views.TextAlignment.Center;
                Control.Gravity = GravityFlags.CenterVertical;
            }
        }
    }
}

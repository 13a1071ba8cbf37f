using AndroidX.Core.Content;
using ObriMex.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(Button), typeof(CustomButtonRenderer))]
namespace ObriMex.Droid.CustomRenderers
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The cast requires the cardview drawable to be a GradientDrawable. Mutate gives this
                // button its own copy, so its colour does not reach other buttons.
                Android.Graphics.Drawables.GradientDrawable gradientDrawable = (Android.Graphics.Drawables.GradientDrawable)ContextCompat.GetDrawable(Context, Resource.Drawable.cardview).Mutate();
                // BackgroundColor is read only when the element is attached. Later changes to it
                // are not applied.
                gradientDrawable.SetColor(Element.BackgroundColor.ToAndroid());
                Control.Background = gradientDrawable;
                Control.SetAllCaps(false);
                
            }
        }
    }
}

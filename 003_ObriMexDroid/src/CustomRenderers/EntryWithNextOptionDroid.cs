/*
 * Renders EntryWithNextOption on Android. It maps the element's ReturnKeyType onto the soft
 * keyboard's action and label, applies the normal background, turns off suggestions and centres
 * the text. When the keyboard action key is pressed, the entry keeps focus for Next and is
 * unfocused otherwise, and Completed is raised in every case.
 */
using ObriMex.CustomRenderers;
using ObriMex.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Graphics;

using AndroidX.Core.Content;
using Xamarin.Forms.Internals;

[assembly: ExportRenderer(typeof(EntryWithNextOption), typeof(EntryWithNextOptionDroid))]
namespace ObriMex.Droid.CustomRenderers
{
    public class EntryWithNextOptionDroid : EntryRenderer
    {
        public EntryWithNextOptionDroid(Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The pattern match both checks the type and binds baseEntry; an element of any other
            // type is left exactly as the base renderer produced it.
            if (Control == null || !(Element is EntryWithNextOption baseEntry))
            {
                return;
            }

            SetReturnType(baseEntry);

            Control.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.normal);
            // This assignment replaces the whole input type with the no-suggestions flag alone, so
            // whatever the base renderer set here is discarded.
            Control.InputType = InputTypes.TextFlagNoSuggestions;
            Control.TextAlignment = Android.Views.TextAlignment.Center;

            Control.EditorAction += (sender, args) =>
            {
                if (baseEntry?.ReturnKeyType != ReturnKeyTypes.Next)
                {
                    baseEntry?.Unfocus();
                }

                baseEntry?.InvokeCompleted();
            };
        }

        void SetReturnType(EntryWithNextOption entry)
        { 
            var keyBoardType = entry.ReturnKeyType;

            // Only Go, Next, Send and Search get their own action; every other value falls through
            // to Done with the label "Done".
            switch (keyBoardType)
            {
                case ReturnKeyTypes.Go:
                    Control.ImeOptions = ImeAction.Go;
                    Control.SetImeActionLabel("Go", ImeAction.Go);
                    break;
                case ReturnKeyTypes.Next:
                    Control.ImeOptions = ImeAction.Next;
                    Control.SetImeActionLabel("Next", ImeAction.Next);
                    break;
                case ReturnKeyTypes.Send:
                    Control.ImeOptions = ImeAction.Send;
                    Control.SetImeActionLabel("Send", ImeAction.Send);
                    break;
                case ReturnKeyTypes.Search:
                    Control.ImeOptions = ImeAction.Search;
                    Control.SetImeActionLabel("Search", ImeAction.Search);
                    break;
                default:
                    Control.ImeOptions = ImeAction.Done;
                    Control.SetImeActionLabel("Done", ImeAction.Done);
                    break;
            }
        }
    }
}

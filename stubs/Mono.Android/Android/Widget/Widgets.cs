// Stand-in for Mono.Android: android.widget views (plain objects, nothing is drawn).
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public string Text { get; set; }

        public GravityFlags Gravity { get; set; }

        public InputTypes InputType { get; set; }

        public ImeAction ImeOptions { get; set; }

        public string ImeActionLabel { get; private set; }

        public bool AllCaps { get; private set; }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// The actionId argument is ignored in this stub, so only the label is kept, whereas
        /// Android's TextView records the action id together with the label.
        /// </summary>
        public void SetImeActionLabel(string label, ImeAction actionId)
        {
            ImeActionLabel = label;
        }

        public void SetAllCaps(bool allCaps)
        {
            AllCaps = allCaps;
        }

        public class EditorActionEventArgs : EventArgs
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public Color? ColorFilter { get; private set; }

        public void SetColorFilter(Color color)
        {
            ColorFilter = color;
        }
    }
}

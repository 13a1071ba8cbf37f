// Stand-in for Mono.Android: android.view, plain view objects (nothing is drawn) and the activity's window.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Secure = 0x2000,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterVertical = 16,
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Center = 4,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string ContentDescription { get; set; }

        public Drawable Background { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public void SetBackgroundColor(Color color)
        {
            // Always replaces the background with a new ColorDrawable, whereas Android recolours
            // an existing ColorDrawable background in place.
            Background = new ColorDrawable(color);
        }

        public void SetBackground(Drawable background)
        {
            Background = background;
        }
    }

    public class ViewGroup : View
    {
        /// <summary>
        /// Nothing in this stub adds children, so ChildCount stays zero and GetChildAt gives null,
        /// unlike Android, where views can be added to a group.
        /// </summary>
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }
    }

    /// <summary>
    /// The activity's window: its flags (e.g. Secure) and an empty decor view.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new Android.Widget.FrameLayout(context);
        }

        public View DecorView { get; }

        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }

    /// <summary>
    /// Layouts are not read here: inflating gives an empty frame to fill in code.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }
}

// Stand-in for Mono.Android: Xamarin.Forms' Android renderers and colour conversion, as plain shells (nothing is drawn).
using System;
using System.ComponentModel;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour as Android ARGB; Color.Default gives opaque black.
        /// </summary>
        public static AColor ToAndroid(this Color self)
        {
            if (self.IsDefault)
            {
                return new AColor(0, 0, 0, 255);
            }

            return new AColor((int)Math.Round(self.R * 255), (int)Math.Round(self.G * 255), (int)Math.Round(self.B * 255), (int)Math.Round(self.A * 255));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs
        where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// A renderer for one element; its native control is made when the element arrives.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : AViewGroup, IRegisterable
        where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Nothing in this stub assigns Element or raises OnElementChanged, whereas Xamarin.Forms
        /// does both in SetElement, and that call is how the subclasses get their controls.
        /// </summary>
        public TElement Element { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(AContext context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// Only stores the control, whereas Xamarin.Forms also adds it as a child view of the
        /// renderer.
        /// </summary>
        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(AContext context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new global::Android.Widget.Button(Context));
            }

            base.OnElementChanged(e);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(AContext context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new global::Android.Widget.EditText(Context));
            }

            base.OnElementChanged(e);
        }
    }

    /// <summary>
    /// Makes the native view of a cell and passes the cell's property changes on.
    /// </summary>
    public class CellRenderer : IRegisterable
    {
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context)
        {
            // No cell content is ever shown here, whereas Xamarin.Forms builds the view from the
            // cell.
            return convertView ?? new global::Android.Widget.FrameLayout(context);
        }

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
    }
}

// Stand-in for Mono.Android: android.graphics colours, colour filters and drawables (nothing is drawn).
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public override string ToString()
        {
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }

    public class PorterDuffColorFilter : Java.Lang.Object
    {
        public PorterDuffColorFilter(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// Each drawable here is already its caller's own, so there is no shared state to copy.
        /// </summary>
        public virtual Drawable Mutate()
        {
            return this;
        }
    }

    /// <summary>
    /// A shape drawable; keeps its fill colour.
    /// </summary>
    public class GradientDrawable : Drawable
    {
        public Color? FillColor { get; private set; }

        public void SetColor(Color argb)
        {
            FillColor = argb;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}

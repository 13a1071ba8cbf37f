using Xamarin.Forms;

namespace ObriMex.Effects
{
    /// <summary>
    /// Keeps the text at its set size whatever the system font size.
    /// </summary>
    public class NoScalingTypeEffect : RoutingEffect
    {
        public NoScalingTypeEffect() : base("ObriMex.NoScalingTypeEffect")
        {
        }
    }
}

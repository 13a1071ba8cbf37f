using Xamarin.Forms;

namespace ObriMex.Effects
{
    /// <summary>
    /// Underlines a label's text, for labels that act as links.
    /// </summary>
    public class UnderlineEffect : RoutingEffect
    {
        public UnderlineEffect() : base("ObriMex.UnderlineEffect")
        {
        }
    }
}

using Xamarin.Forms;

namespace ObriMex.Effects
{
    /// <summary>
    /// Lets the platform scale the text with the system font size; a platform without the effect
    /// leaves the element unchanged.
    /// </summary>
    public class DynamicTypeEffect : RoutingEffect
    {
        public DynamicTypeEffect() : base("ObriMex.DynamicTypeEffect")
        {
        }
    }
}

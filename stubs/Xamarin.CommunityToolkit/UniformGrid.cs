// Stand-in for Xamarin Community Toolkit's UniformGrid: a plain grid; nothing is laid out here.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// The toolkit's views namespace, which LogsPage names; no page uses the view itself.
    /// </summary>
    public class UniformGrid : Grid
    {
    }
}

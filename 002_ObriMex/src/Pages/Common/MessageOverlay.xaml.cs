/*
 * Grid-based overlay view whose child views come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObriMex.Pages.Common
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessageOverlay : Grid
	{
		public MessageOverlay()
		{
			InitializeComponent();
		}
	}
}

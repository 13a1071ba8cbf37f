using ObriMex.CustomRenderers;
using ObriMex.Pages.Common;
using Xamarin.Forms;
namespace ObriMex.Pages
{
	public partial class TokensPage : ContentPage
	{
		public TokensPage()
		{
			InitializeComponent();
			// Each row gets its own ExtendedViewCell wrapping a new TokenItem, so rows never share
			// a view instance.
			TokenList.ItemTemplate = new DataTemplate(() => new ExtendedViewCell
			{
				View = new TokenItem()
			});
		}
	}
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObriMex.Pages.Common
{
    /// <summary>
    /// One row of the token list, bound to a TokenModel; its buttons run the tokens page model's
    /// commands with the row's token.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TokenItem : ContentView
    {
        public TokenItem()
        {
            InitializeComponent();
        }
    }
}

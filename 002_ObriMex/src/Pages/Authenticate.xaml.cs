/*
 * Code-behind for a XAML-compiled page whose constructor only loads its markup layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObriMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Authenticate : ContentPage
    {
        public Authenticate()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}

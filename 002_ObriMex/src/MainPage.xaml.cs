/*
 * Main content page; its constructor only builds the components declared for it.
 */
using Xamarin.Forms;

namespace ObriMex
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

    }
}

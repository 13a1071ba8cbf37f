/*
 * Empty internal base class whose only member is a parameterless constructor.
 */
using Plugin.Multilingual;
using Xamarin.Forms;

namespace ObriMex.PageModels.ViewModels
{
    class ViewModelBase
    {
        public ViewModelBase()
        {

        }
    }
}

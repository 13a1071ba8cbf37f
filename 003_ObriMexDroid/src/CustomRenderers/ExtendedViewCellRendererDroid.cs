/*
 * Lets an ExtendedViewCell show its SelectedBackgroundColor while selected on Android and get its
 * original background back afterwards. GetCellCore records the native view and its background, and
 * each IsSelected change swaps between the two.
 */
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.Views;
using View = Android.Views.View;
using ObriMex.CustomRenderers;
using ObriMex.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(ExtendedViewCell), typeof(ExtendedViewCellRendererDroid))]
namespace ObriMex.Droid.CustomRenderers
{
    public class ExtendedViewCellRendererDroid : ViewCellRenderer
    {
        private View _cellCore;
        private Drawable _unselectedBackground;
        private bool _selected;

        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Android.Content.Context context)
        {
            _cellCore = base.GetCellCore(item, convertView, parent, context);
            _selected = false;
            // The drawable is kept so that deselection can restore the exact original background,
            // not just a colour.
            _unselectedBackground = _cellCore.Background;
            return _cellCore;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Required to maintain base implementation
            base.OnCellPropertyChanged(sender, args);

            // The flag is flipped on each IsSelected notification rather than read from the cell.
            // It therefore matches the cell only while notifications alternate, starting from the
            // unselected state set in GetCellCore.
            if (args.PropertyName == "IsSelected")
            {
                _selected = !_selected;

                if (_selected)
                {
                    var cell = sender as ExtendedViewCell;
                    _cellCore.SetBackgroundColor(cell.SelectedBackgroundColor.ToAndroid());
                }
                else
                {
                    _cellCore.SetBackground(_unselectedBackground);
                }
            }
        }
    }
}

using Xamarin.Forms;

namespace ObriMex.CustomRenderers
{
    /// <summary>
    /// An entry whose keyboard return key is chosen by ReturnKeyType; the platform renderer calls
    /// InvokeCompleted when that key is pressed.
    /// </summary>
    public class EntryWithNextOption : Entry
    {
        public static readonly BindableProperty ReturnKeyTypeProperty = BindableProperty.Create(nameof(ReturnKeyType), typeof(ReturnKeyTypes), typeof(EntryWithNextOption), ReturnKeyTypes.Done);

        public ReturnKeyTypes ReturnKeyType
        {
            get => (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty);
            set => SetValue(ReturnKeyTypeProperty, value);
        }

        public void InvokeCompleted()
        {
            ((IEntryController)this).SendCompleted();
        }
    }

    public enum ReturnKeyTypes
    {
        Default,
        Go,
        Next,
        Send,
        Search,
        Done
    }
}

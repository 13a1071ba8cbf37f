/*
 * Xamarin.Forms behavior that, while attached to an Entry, passes every text change through
 * ToAlphaNumericLatin and stores the result back in the entry.
 */
using ObriMex.Helpers;
using Xamarin.Forms;

namespace ObriMex.Behaviors
{
    public class EntryAlphaNumericValidation : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;
            text = text.ToAlphaNumericLatin();

            // Text is written only when it differs: assigning it fires TextChanged again, and that
            // second pass finds nothing to change, so the cycle stops.
            if (entry.Text != text)
            {
                entry.Text = text;
            }
        }
    }
}

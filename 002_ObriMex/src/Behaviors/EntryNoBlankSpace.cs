/*
 * Xamarin.Forms behavior that removes every space character from an Entry's text each time the
 * text changes while attached.
 */
using System;
using Xamarin.Forms;

namespace ObriMex.Behaviors
{
    public class EntryNoBlankSpace : Behavior<Entry>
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
            // Null or empty text is left alone, so clearing the entry never causes a rewrite.
            if (string.IsNullOrEmpty(text)) return;

            // Only the plain space is removed, e.g. "a b" becomes "ab"; tabs and other whitespace
            // stay.
            text = text.Replace(" ", "");
            // The assignment raises TextChanged once more, and that pass finds no spaces and
            // writes nothing.
            if (entry.Text != text)
            {
                entry.Text = text;
            }
        }
    }
}

/*
 * XAML markup extension that replaces its Text key with the translated string from the registered
 * ITranslationService. When no translation exists, it falls back to a message naming the key and
 * the current culture.
 */
using System;
using ObriMex.Services;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using Plugin.Multilingual;

namespace ObriMex.MarkupExtensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        ITranslationService _translationService;

        public TranslateExtension()
        {
            // The service is resolved at construction, so it must be registered in FreshIOC before
            // any XAML using this extension loads.
            _translationService = FreshIOC.Container.Resolve<ITranslationService>();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return "";
            }

            var translation = _translationService.Translate(Text);

            // A null translation is shown as text naming the key and culture, which makes missing
            // entries visible on screen.
            if (translation == null)
            {
                var locale = CrossMultilingual.Current.CurrentCultureInfo.Name;
                translation = $"Key '{Text}' missing in '{locale}.";
            }

            return translation;
        }
    }
}

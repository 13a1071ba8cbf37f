/*
 * Resolves display strings by key from two sources: strings supplied by the theme service and,
 * when that gives nothing, the app's compiled resources for the current culture.
 * TranslationService holds one translator of each kind and always asks the theme one first.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using FreshMvvm;
using Plugin.Multilingual;
using ObriMex.Theming;

namespace ObriMex.Services
{
    public class AppResourceTranslator : ITranslator
    {
        #region Resource Identifier

        private const string ResourceId = "ObriMex.Resources.AppResources";

        #endregion

        private readonly ResourceManager _resourceManager;

        public AppResourceTranslator()
        {
            // Loads the resource set from the assembly that contains TranslationService.
            _resourceManager = new ResourceManager(ResourceId, typeof(TranslationService).GetTypeInfo().Assembly);
        }

        public string Translate(string key)
        {
            // The culture is read on every call, so a language change applies to the next lookup
            // without creating a new translator.
            CultureInfo ci = CrossMultilingual.Current.CurrentCultureInfo;
            return _resourceManager.GetString(key, ci);
        }
    }

    public class LorviLinTranslator : ITranslator
    {
        private readonly IThemeService _themeService;

        public LorviLinTranslator(IThemeService themeService)
        {
            _themeService = themeService;
        }

        /// <summary>
        /// Any exception from the theme service and any blank value both give null, which makes
        /// TranslationService fall back to the app resources.
        /// </summary>
        public string Translate(string key)
        {
            try
            {
                var value = _themeService.GetAppString(key);

                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
            catch
            {
            }

            return null;
        }
    }


    public class TranslationService : ITranslationService
    {
        private readonly ITranslator _appResourceTranslator;
        private readonly ITranslator _lorviLinTranslator;

        /// <summary>
        /// Resolves IThemeService from the FreshIOC container at construction, so it must be
        /// registered before this service is created.
        /// </summary>
        public TranslationService() : this(new AppResourceTranslator(), new LorviLinTranslator(FreshIOC.Container.Resolve<IThemeService>()))
        {

        }

        public TranslationService(ITranslator appResourceTranslator, ITranslator lorviLinTranslator)
        {
            _appResourceTranslator = appResourceTranslator;
            _lorviLinTranslator = lorviLinTranslator;
        }

        public string Translate(string key)
        {
            var value = _lorviLinTranslator.Translate(key);

            // Only null or empty counts as missing here, and LorviLinTranslator already turns
            // whitespace into null. If both sources miss, the resource lookup's result is
            // returned, which can be null.
            return string.IsNullOrEmpty(value) ? _appResourceTranslator.Translate(key) : value;
        }
    }
}

/*
 * Holds app-wide theme state in static members and pushes it into the running Xamarin.Forms
 * application. ApplyTheme is the central step: it copies a theme's colours into static properties,
 * persists the theme as JSON in Application.Current.Properties, rewrites colour resources and the
 * navigation-bar style on the main thread, and reloads AppStrings from the app-strings file under
 * the theme URL's host folder. LoadTheme and RemoveThemes read and delete ThemeStyleModel rows
 * through lazily created SQLite repositories, and RemoveThemes then re-applies DefaultTheme. The
 * static constructor sets DefaultTheme before any member can fall back to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using Newtonsoft.Json;
using ObriMex.Controls;
using ObriMex.Core;
using ObriMex.Database;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObriMex.Theming
{
    public static class ThemeStore
    {
        /// <summary>
        /// Each repository is created on first use rather than when the type is initialised.
        /// </summary>
        private static readonly Lazy<IRepository<ThemeStyleModel>> themeRepository = new Lazy<IRepository<ThemeStyleModel>>(() => new SqliteRepositoryFactory().Create<ThemeStyleModel>());
        private static readonly Lazy<IRepository<ThemeResourceModel>> resourceRepository = new Lazy<IRepository<ThemeResourceModel>>(() => new SqliteRepositoryFactory().Create<ThemeResourceModel>());
        private static readonly Lazy<IRepository<TokenModel>> tokenRepository = new Lazy<IRepository<TokenModel>>(() => new SqliteRepositoryFactory().Create<TokenModel>());
        private static readonly Lazy<ISecureStorageService> secureStorageService = new Lazy<ISecureStorageService>(() => FreshIOC.Container.Resolve<ISecureStorageService>());

        /// <summary>
        /// Built once in the static constructor; every fallback in this class returns this same
        /// instance.
        /// </summary>
        public static ThemeStyleModel DefaultTheme { get; private set; }
        /// <summary>
        /// Hex strings that ApplyTheme sets and GetDynamicStyles parses; they start at the
        /// constructor's defaults.
        /// </summary>
        public static string PrimaryColor { get; private set; }
        public static string SecondaryColor { get; private set; }
        public static string TextColor { get; private set; }

        public static ThemeStyleModel CurrentTheme
        {
            get
            {
                try
                {
                    // Deserialised from JSON on every read, so each call returns a new object; a
                    // missing key or JSON that fails to deserialise yields DefaultTheme.
                    if (Application.Current.Properties.ContainsKey(CurrentThemeKey))
                    {
                        return JsonConvert.DeserializeObject<ThemeStyleModel>(Application.Current.Properties[CurrentThemeKey] as string);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to get current theme", ex);
                }

                return DefaultTheme;
            }

            private set
            {
                // Null is ignored, so this setter cannot clear the stored theme.
                if (value == null)
                    return;

                try
                {
                    var json = JsonConvert.SerializeObject(value);
                    Application.Current.Properties[CurrentThemeKey] = json;
                    // Not awaited, so the setter returns before the save finishes.
                    Application.Current.SavePropertiesAsync();
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to set current theme {value?.LorviLinUrl}", ex);
                }
            }
        }
        /// <summary>
        /// ApplyStrings replaces the whole dictionary; it starts empty.
        /// </summary>
        public static Dictionary<string, string> AppStrings { get; private set; }
        /// <summary>
        /// Key under which CurrentTheme's JSON is kept in Application.Current.Properties.
        /// </summary>
        const string CurrentThemeKey = "CurrentTheme";

        static ThemeStore()
        {
            AppStrings = new Dictionary<string, string>();

            SecondaryColor = "#FFFFFF";
            PrimaryColor = "#262C68";
            TextColor = "#000000";

            DefaultTheme = new ThemeStyleModel()
            {
                PrimaryColor = PrimaryColor,
                SecondaryColor = SecondaryColor,
                TextColor = TextColor
            };
        }

        /// <summary>
        /// A blank URL removes every ThemeStyleModel, otherwise only rows whose LorviLinUrl matches
        /// ignoring case. DefaultTheme is applied afterwards, and failures are logged unless
        /// ShouldIgnoreForLogging returns true for them.
        /// </summary>
        public static async Task RemoveThemes(string lorviLinUrl = "")
        {
            try
            {
                var themesToRemove = new List<ThemeStyleModel>();
                var themeList = (await themeRepository.Value.GetDataListAsync())?.ToList();

                themesToRemove = !string.IsNullOrWhiteSpace(lorviLinUrl) ? themeList?.Where(t => !string.IsNullOrEmpty(t.LorviLinUrl) && t.LorviLinUrl.Equals(lorviLinUrl, StringComparison.OrdinalIgnoreCase)).ToList() : themeList;

                foreach (var theme in themesToRemove)
                {
                    await themeRepository.Value.DeleteData(theme);
                }

                ApplyTheme(DefaultTheme);
            }
            catch (Exception ex)
            {
                if (ex.ShouldIgnoreForLogging()) return;

                Log.Error($"Failed to remove themes {lorviLinUrl}", ex);
            }
        }

        private static async Task<string> GetDefaultThemeUrl()
        {
            // Picks the token with the highest Index among those with a non-empty EnrolUrl; null
            // when there is none.
            var theme = (await tokenRepository.Value.GetDataListAsync())?.OrderByDescending(t => t.Index).FirstOrDefault(t => !string.IsNullOrEmpty(t.EnrolUrl))?.EnrolUrl;

            return theme;
        }

        public static async Task<ThemeStyleModel> LoadTheme(string lorviLinUrl = "")
        {
            try
            {
                // A blank URL is replaced by the latest token's EnrolUrl; if that is blank too, no
                // stored theme matches, or an error occurs, DefaultTheme is returned.
                if (string.IsNullOrWhiteSpace(lorviLinUrl))
                {
                    // Get the Default Theme URL - pulled from most recent (or first) token regardless of system state
                    var defaultThemeUrl = await GetDefaultThemeUrl();

                    lorviLinUrl = defaultThemeUrl;
                }

                if (!string.IsNullOrWhiteSpace(lorviLinUrl))
                {
                    // Get matching themes for the provided enrolment code
                    var matchingTheme = (await themeRepository.Value.GetDataListAsync())?.FirstOrDefault(t => !string.IsNullOrEmpty(t.LorviLinUrl) && t.LorviLinUrl.Equals(lorviLinUrl, StringComparison.OrdinalIgnoreCase));

                    return matchingTheme ?? DefaultTheme;
                }
            }
            catch (Exception ex)
            {
                if (ex.ShouldIgnoreForLogging()) return DefaultTheme;

                Log.Error($"Failed to load theme {lorviLinUrl}", ex);
            }

            return DefaultTheme;
        }

        public static void ApplyTheme(ThemeStyleModel theme)
        {
            // A null theme, or a null colour on it, falls back colour by colour to DefaultTheme;
            // e.g. a theme with only PrimaryColor set keeps it and takes the default secondary and
            // text colours.
            PrimaryColor = theme?.PrimaryColor ?? DefaultTheme.PrimaryColor;
            SecondaryColor = theme?.SecondaryColor ?? DefaultTheme.SecondaryColor;
            TextColor = theme?.TextColor ?? DefaultTheme.TextColor;

            // A null theme leaves the persisted CurrentTheme as it was.
            if (theme != null)
                CurrentTheme = theme;

            // Must follow the assignments above: the queued main-thread action reads the static
            // colours when it runs, not when it is queued.
            ApplyStyles();
            // With a null theme the URL is null, so ApplyStrings returns early and the previous
            // AppStrings stay.
            ApplyStrings(theme?.LorviLinUrl);
        }

        private static void ApplyStrings(string lorviLinUrl)
        {
            try
            {
                // Reads the file that ThemeService.SaveFile wrote for the app-strings resource,
                // AppDataDirectory/<host>/AppStringsKey. A missing file leaves AppStrings
                // unchanged; a null parse result clears it to empty.
                if (string.IsNullOrWhiteSpace(lorviLinUrl) || string.IsNullOrWhiteSpace(ThemeParser.AppStringsKey) || !Uri.TryCreate(lorviLinUrl, UriKind.Absolute, out var url))
                    return;

                var path = Path.Combine(FileSystem.AppDataDirectory, url.Host);

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path = Path.Combine(path, ThemeParser.AppStringsKey);

                if (!File.Exists(path))
                    return;

                var properties = File.ReadAllText(path);

                AppStringsParser.TryParse(properties, out var result);
                AppStrings = result ?? new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to apply Theme app strings", ex);
            }
        }

        // Apply xaml styles
        private static void ApplyStyles()
        {
            // Resource changes are posted to the UI thread, so ApplyTheme returns before they take
            // effect.
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var style in GetDynamicStyles())
                {
                    Application.Current.Resources[style.Key] = style.Value;
                }

                var typeName = typeof(SeNavigationPage).FullName;

                // The implicit style added below is stored under the target type's full name, so
                // the old one is removed first to avoid a duplicate-key error on Add.
                if (Application.Current.Resources.ContainsKey(typeName))
                    Application.Current.Resources.Remove(typeName);

                // The bar background takes the primary colour and the bar text the secondary
                // colour, both passed as the hex strings.
                var navBarStyle = new Style(typeof(SeNavigationPage))
                {
                    Setters = {
                               new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = PrimaryColor },
                               new Setter { Property = NavigationPage.BarTextColorProperty, Value = SecondaryColor }
                             }
                };

                Application.Current.Resources.Add(navBarStyle);
            });
        }

        private static Dictionary<string, object> GetDynamicStyles()
        {
            // Color.FromHex turns the stored hex strings into Colors; the three keys overwrite any
            // existing resource of the same name.
            var primaryColor = Color.FromHex(PrimaryColor);
            var secondaryColor = Color.FromHex(SecondaryColor);
            var textColor = Color.FromHex(TextColor);

            return new Dictionary<string, object>
            {
                { "PrimaryColor", primaryColor },
                { "SecondaryColor", secondaryColor },
                { "TextColor", textColor }
            };
        }
    }
}

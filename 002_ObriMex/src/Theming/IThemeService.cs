/*
 * Declares the current theme, applying a theme, loading and removing themes per url, resource
 * hashes, saving resources, images and app strings. App applies CurrentTheme once at startup,
 * before the first page is built.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObriMex.Theming
{
    public interface IThemeService
    {
        ThemeStyleModel CurrentTheme { get; }

        string GetAppString(string key);

        void ApplyTheme(ThemeStyleModel theme);

        Task<ThemeStyleModel> LoadTheme(string lorviLinUrl = "");

        Task RemoveThemes(string lorviLinUrl);

        Task<List<KeyValuePair<string, string>>> GetResourceHashes(string lorviLinUrl);

        Task SaveResource(string lorviLinUrl, ThemeResourceResponse themeResource);

        Task<ImageSource> GetImage(string talveLioUrl, string imageName);
    }
}

// Stand-in for Plugin.Multilingual: the app's current language.
using System.Globalization;

namespace Plugin.Multilingual
{
    public static class CrossMultilingual
    {
        public static IMultilingual Current { get; } = new Multilingual();
    }

    public interface IMultilingual
    {
        /// <summary>
        /// The current thread's UI culture; setting it changes the language translations use.
        /// </summary>
        CultureInfo CurrentCultureInfo { get; set; }
    }

    internal sealed class Multilingual : IMultilingual
    {
        public CultureInfo CurrentCultureInfo
        {
            get => CultureInfo.CurrentUICulture;
            set => CultureInfo.CurrentUICulture = value;
        }
    }
}

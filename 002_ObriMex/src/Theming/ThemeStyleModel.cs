/*
 * Describes one row of the SQLite table Theme: a Guid key, the URL it belongs to and three colour
 * strings. Each colour setter normalises its value so stored colours carry a leading #, the form
 * ThemeStore later passes to Color.FromHex.
 */
using System;
using Xamarin.Forms;
using SQLite;

namespace ObriMex.Theming
{
    [Table("Theme")]
    public class ThemeStyleModel
    {
        [PrimaryKey, NotNull]
        public Guid Id { get; set; }

        /// <summary>
        /// ThemeService and ThemeStore match this against a URL, ignoring case, to find that URL's
        /// theme.
        /// </summary>
        public string LorviLinUrl { get; set; }

        private string _primaryColor;
        public string PrimaryColor
        {
            get
            {
                return _primaryColor;
            }
            set
            {
                // Blank values are kept as given; otherwise a missing # is prepended, e.g. 262C68
                // becomes #262C68 while #FFFFFF is unchanged. The other two colour setters follow
                // the same rule.
                _primaryColor = string.IsNullOrWhiteSpace(value) || value.StartsWith("#", StringComparison.OrdinalIgnoreCase) ? value : "#" + value;
            }
        }

        private string _secondaryColor;
        public string SecondaryColor
        {
            get
            {
                return _secondaryColor;
            }
            set
            {
                _secondaryColor = string.IsNullOrWhiteSpace(value) || value.StartsWith("#", StringComparison.OrdinalIgnoreCase) ? value : "#" + value;
            }
        }

        private string _textColor;
        public string TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = string.IsNullOrWhiteSpace(value) || value.StartsWith("#", StringComparison.OrdinalIgnoreCase) ? value : "#" + value;
            }
        }

        public ThemeStyleModel()
        {

        }
    }
}

/*
 * Reads a URL-escaped "name:data" string into a ThemeResourceResponse. When the name matches the
 * app-strings key, ignoring case, the data is read as hex, decoded to UTF-8 text and split into
 * key=value pairs. Any other name keeps only the name and the raw data. TryParse returns false
 * with a null result on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObriMex.Helpers;

namespace ObriMex.Theming
{
    public static class ThemeParser
    {
        public const string AppStringsKey = "app_strings_v9.txt";
        public const string Logo1080Key = "logo1080.png";
        public const string LogoKey = "logo.png";
        public const string SmallKey = "small.png";
        public const string LogoBigKey = "logobig.png";

        public static bool TryParse(string body, out ThemeResourceResponse result)
        {
            try
            {
                result = Parse(body);
                return true;
            }
            catch
            {
                result = null;
            }

            return false;
        }

        public static ThemeResourceResponse Parse(string body)
        {
            // Unescaping comes before the split, so an escaped colon such as "a%3Ab" also acts as
            // a separator and gives FileName "a".
            body = Uri.UnescapeDataString(body);
            // Only the first two segments are used; input with no colon throws at arr[1].
            var arr = body.Split(':');

            if (arr[0].Equals(AppStringsKey, StringComparison.OrdinalIgnoreCase))
            {
                var decode = Decode(arr[1]);
                // Unlike AppStringsParser, repeated keys are all kept as list entries, in order.
                var result = decode.Split(new[] { "\r", "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(value => value.Split('='))
                            .Select(p => new KeyValuePair<string, string>(p[0], p[1]));

                return new ThemeResourceResponse
                {
                    FileName = arr[0],
                    FileData = arr[1],
                    AppStrings = result.ToList()
                };
            }

            return new ThemeResourceResponse
            {
                FileName = arr[0],
                FileData = arr[1]
            };
        }

        static string Decode(string givenString)
        {
            var decoded = SoftTokenBase32Helper.HexToBuffer(givenString);

            return Encoding.UTF8.GetString(decoded);
        }
    }
}

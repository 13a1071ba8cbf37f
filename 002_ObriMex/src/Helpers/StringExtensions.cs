using System.Linq;

namespace ObriMex.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Keeps only A-Z, a-z and 0-9, e.g. "ab c-é1" gives "abc1"; null stays null.
        /// </summary>
        public static string ToAlphaNumericLatin(this string text)
        {
            if (text == null)
            {
                return null;
            }

            return new string(text.Where(c => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')).ToArray());
        }
    }
}

/*
 * Turns newline-separated key=value text into a dictionary, keeping the first value for each
 * repeated key. TryParse wraps Parse and turns any exception into false with a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriMex.Theming
{
    public static class AppStringsParser
    {
        public static bool TryParse(string body, out Dictionary<string, string> result)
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

        public static Dictionary<string, string> Parse(string strings)
        {
            // "\r" is listed before "\r\n", so CRLF splits as two breaks and the empty piece
            // between them is dropped; a line without '=' throws at p[1], and "a=b=c" yields a→b.
            var result = strings.Split(new[] { "\r", "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(value => value.Split('=')).Select(p => new KeyValuePair<string, string>(p[0], p[1]));
            // Keys are compared ordinally, so "K" and "k" count as different keys.
            var grp = result.GroupBy(s => s.Key)
                            .Where(g => g.Count() > 1)
                            .Select(s => s.Key)
                            .ToList();

            var list = result.ToList();

            // Each repeated key loses its later occurrences, so "k=1\nk=2\nk=3" keeps k=1.
            foreach (var duplicateKey in grp)
            {
                while (list.Count(s => s.Key.Equals(duplicateKey)) > 1)
                {
                    list.RemoveAt(list.FindLastIndex(s => s.Key.Equals(duplicateKey)));
                }
            }

            // Cannot hit a duplicate-key exception, because the loop above leaves each key once.
            return list.ToDictionary(k => k.Key, v => v.Value);
        }
    }
}

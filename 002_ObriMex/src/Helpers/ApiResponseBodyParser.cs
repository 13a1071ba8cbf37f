/*
 * Turns a plain-text response body of KEY:value lines into an ApiResponseBody. Parse throws on
 * malformed input, and TryParse wraps it so that any exception becomes a false return with a null
 * result.
 */
using ObriMex.Models;
using System.Collections.Generic;
using System.Linq;

namespace ObriMex.Helpers
{
    public static class ApiResponseBodyParser
    {
        public static bool TryParse(string body, out ApiResponseBody result)
        {
            try
            {
                result = Parse(body);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public static ApiResponseBody Parse(string body)
        {
            // Lines split on CR or LF with empty entries dropped. Each line splits on every colon
            // and keeps only the first two parts, so "MESSAGE:a:b" yields "a". A line with no
            // colon throws IndexOutOfRange once a lookup below enumerates this lazy query, which
            // is still inside Parse.
            var pairs = body
                    .Split(new[] { '\r', '\n', }, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(value => value.Split(':'))
                    .Select(p => new KeyValuePair<string, string>(p[0], p[1]));

            // Keys match case-sensitively. A missing key leaves its property null, the first of
            // duplicate keys wins, and every RESOURCE line is collected in order, giving an empty
            // list when there are none.
            var apiResult = new ApiResponseBody
            {
                Version = pairs?.FirstOrDefault(p => p.Key == "VERSION").Value,
                Result = pairs?.FirstOrDefault(p => p.Key == "RESULT").Value,
                Resources = pairs?.Where(p => p.Key == "RESOURCE").Select(p => p.Value).ToList(),
                Message = pairs?.FirstOrDefault(p => p.Key == "MESSAGE").Value,
                Challenge = pairs?.FirstOrDefault(p => p.Key == "CHALLENGE").Value
            };

            return apiResult;
        }
    }
}

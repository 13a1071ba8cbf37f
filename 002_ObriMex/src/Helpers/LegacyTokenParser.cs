/*
 * Builds a TokenModel from a pipe-separated legacy string. Parse throws on malformed input, and
 * TryParse turns any exception into false with a null result.
 */
using ObriMex.Models;
using System;

namespace ObriMex.Helpers
{
    public static class LegacyTokenParser
    {
        public static bool TryParse(string tokenString, out TokenModel result)
        {
            try
            {
                result = Parse(tokenString);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public static TokenModel Parse(string tokenString)
        {
            // Fields by position are user, display, secret, period, enrol URL, push flag and
            // unlocking flag. Fewer than seven fields throw, extra fields are ignored, and TokenId
            // is left unset.
            string[] tokenProperties = tokenString.Split('|');

            // A flag accepts "true" or "false" in any case, or "1"; any other text means false. So
            // "u|d|ABC|30||1|False" gives push on, unlocking off and Period 30.
            if (!bool.TryParse(tokenProperties[5], out var isPushEnabled))
            {
                isPushEnabled = tokenProperties[5] == "1";
            }

            if (!bool.TryParse(tokenProperties[6], out var isUnlockingRequired))
            {
                isUnlockingRequired = tokenProperties[6] == "1";
            }

            // Convert.ToInt32 throws on a non-numeric or empty period field, which makes TryParse
            // return false.
            return new TokenModel
            {
                User = tokenProperties[0],
                Display = tokenProperties[1],
                Token = tokenProperties[2],
                Period = Convert.ToInt32(tokenProperties[3]),
                EnrolUrl = tokenProperties[4],
                IsPushEnabled = isPushEnabled,
                IsUnlockingRequired = isUnlockingRequired
            };
        }
    }
}

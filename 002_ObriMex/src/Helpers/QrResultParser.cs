using System;
using System.Web;
using ObriMex.Models;

namespace ObriMex.Helpers
{
    /// <summary>
    /// Reads an enrolment QR code, an otpauth-style URI:
    /// otpauth://totp/[issuer:]user?secret=BASE32&amp;issuer=LorviLin&amp;period=30&amp;flags=APUL
    /// &amp;display=Name&amp;secenrol=https://server/org. Only secret and the user label are required;
    /// issuer defaults to LorviLin and period to 30. Flags are read by SoftTokenFlagsHelper and
    /// secenrol is the enrolment server's URL.
    /// </summary>
    public static class QrResultParser
    {
        public static bool TryParse(string scanResult, out QrParseResult result)
        {
            try
            {
                result = Parse(scanResult);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Throws for text that is not an otpauth URI, has no user or no secret, or has a period
        /// that is not a positive number.
        /// </summary>
        public static QrParseResult Parse(string scanResult)
        {
            var uri = new Uri(scanResult);
            if (!uri.Scheme.Equals("otpauth", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Not an otpauth URI");
            }

            var query = HttpUtility.ParseQueryString(uri.Query);
            var label = Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/'));
            var user = label.Substring(label.IndexOf(':') + 1).Trim();
            var secret = query.Get("secret");
            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(secret))
            {
                throw new FormatException("User or secret missing");
            }

            var period = query.Get("period") == null ? 30 : int.Parse(query.Get("period"));
            if (period <= 0)
            {
                throw new FormatException("Period must be positive");
            }

            return new QrParseResult
            {
                Secret = secret.Trim().ToUpperInvariant(),
                User = user,
                Display = query.Get("display"),
                EnrolUrl = query.Get("secenrol") ?? string.Empty,
                Flags = query.Get("flags") ?? string.Empty,
                Period = period,
                Issuer = query.Get("issuer") ?? TokenModel.LORVILIN_ISSUER
            };
        }
    }
}

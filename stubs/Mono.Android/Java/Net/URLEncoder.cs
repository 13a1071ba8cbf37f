// Stand-in for Mono.Android: java.net, named by a using in the Android head.
using System.Text;

namespace Java.Net
{
    public static class URLEncoder
    {
        /// <summary>
        /// Form encoding: letters, digits and ".-*_" stay, a space becomes '+', the rest %XX of the
        /// bytes in the given encoding.
        /// </summary>
        public static string Encode(string s, string enc)
        {
            var builder = new StringBuilder();
            foreach (var b in Encoding.GetEncoding(enc).GetBytes(s))
            {
                var c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || ".-*_".IndexOf(c) >= 0)
                {
                    builder.Append(c);
                }
                else if (c == ' ')
                {
                    builder.Append('+');
                }
                else
                {
                    builder.Append('%').Append(b.ToString("X2"));
                }
            }

            return builder.ToString();
        }
    }
}

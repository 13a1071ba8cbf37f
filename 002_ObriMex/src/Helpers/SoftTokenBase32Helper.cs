using System;
using System.Text;

namespace ObriMex.Helpers
{
    /// <summary>
    /// RFC 4648 Base32 (alphabet A-Z, 2-7) and the hex and URL encodings the server protocol uses.
    /// </summary>
    public static class SoftTokenBase32Helper
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Case is ignored, and '=' padding, spaces and dashes are skipped; bits left over after the
        /// last whole byte are dropped. Any other character throws FormatException.
        /// </summary>
        public static byte[] Base32Decode(string input)
        {
            var bytes = new System.Collections.Generic.List<byte>();
            int buffer = 0;
            int bitsLeft = 0;
            foreach (var c in input.ToUpperInvariant())
            {
                if (c == '=' || c == ' ' || c == '-')
                {
                    continue;
                }

                var value = Alphabet.IndexOf(c);
                if (value < 0)
                {
                    throw new FormatException($"'{c}' is not a Base32 character");
                }

                buffer = (buffer << 5) | value;
                bitsLeft += 5;
                if (bitsLeft >= 8)
                {
                    bitsLeft -= 8;
                    bytes.Add((byte)(buffer >> bitsLeft));
                    buffer &= (1 << bitsLeft) - 1;
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Encodes without '=' padding; the last group is filled with zero bits, so 10 bytes give
        /// 16 characters.
        /// </summary>
        public static string Base32Encode(byte[] data)
        {
            var result = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0;
            int bitsLeft = 0;
            foreach (var b in data)
            {
                buffer = (buffer << 8) | b;
                bitsLeft += 8;
                while (bitsLeft >= 5)
                {
                    bitsLeft -= 5;
                    result.Append(Alphabet[(buffer >> bitsLeft) & 31]);
                }
                buffer &= (1 << bitsLeft) - 1;
            }

            if (bitsLeft > 0)
            {
                result.Append(Alphabet[(buffer << (5 - bitsLeft)) & 31]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Packs two six-digit codes (each below 2^20) into 40 bits, first code high, and encodes
        /// them as exactly 8 Base32 characters.
        /// </summary>
        public static string Base32EncodeTwoIntegers(int first, int second)
        {
            long packed = ((long)(first & 0xFFFFF) << 20) | (uint)(second & 0xFFFFF);
            var bytes = new byte[5];
            for (var i = 4; i >= 0; i--)
            {
                bytes[i] = (byte)(packed & 0xFF);
                packed >>= 8;
            }

            return Base32Encode(bytes);
        }

        /// <summary>
        /// Two hex digits per byte, either case; an odd length or a non-hex character throws.
        /// </summary>
        public static byte[] HexToBuffer(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return new byte[0];
            }

            return Convert.FromHexString(hex);
        }

        /// <summary>
        /// Lowercase hex, each byte preceded by prefix and bytes joined by separator, e.g. prefix
        /// "0x" and separator "," give "0x0a,0xff".
        /// </summary>
        public static string BufferToHex(byte[] buffer, string prefix, string separator)
        {
            var result = new StringBuilder();
            for (var i = 0; i < buffer.Length; i++)
            {
                if (i > 0)
                {
                    result.Append(separator);
                }

                result.Append(prefix).Append(buffer[i].ToString("x2"));
            }

            return result.ToString();
        }

        /// <summary>
        /// Percent-encodes everything but RFC 3986 unreserved characters; null gives "".
        /// </summary>
        public static string UrlEncode(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }
    }
}

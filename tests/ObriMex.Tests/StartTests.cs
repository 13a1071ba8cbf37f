/*
 * Checks that a token added by hand shows the expected six-digit code and countdown, and that it
 * is still listed with a valid code after a restart on the same data directory. Totp computes
 * codes independently for comparison, and Step gives the current 30-second counter. The other test
 * classes reuse both.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ObriMex.Tests
{
    public class StartTests
    {
        private const string Secret = "JBFHX9CSUMMI2IFV";

        /// <summary>
        /// RFC 6238 TOTP with HMAC-SHA1, six digits, written here apart from the app's code.
        /// </summary>
        public static string Totp(string base32, long step)
        {
            var alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            // Each base32 character becomes five bits, so a 16-character secret gives 80 bits and
            // 10 key bytes. Bits short of a full byte are dropped by the integer division.
            var bits = string.Concat(base32.Trim('=').Select(c => Convert.ToString(alphabet.IndexOf(c), 2).PadLeft(5, '0')));
            var key = Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
            // The counter is hashed as eight big-endian bytes, so the bytes BitConverter gives on
            // a little-endian machine are reversed.
            var message = BitConverter.GetBytes(step);
            Array.Reverse(message);
            var hash = new System.Security.Cryptography.HMACSHA1(key).ComputeHash(message);
            // The low four bits of the last byte pick an offset from 0 to 15, so the four bytes
            // read always fit in the 20-byte hash. The top bit is masked off, and D6 pads the
            // remainder, so 4321 becomes 004321.
            var offset = hash[19] & 0xf;
            var code = ((hash[offset] & 0x7f) << 24 | hash[offset + 1] << 16 | hash[offset + 2] << 8 | hash[offset + 3]) % 1000000;
            return code.ToString("D6");
        }

        public static long Step()
        {
            // Unix seconds divided by 30, so second 95 is step 3.
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
        }

        [Fact]
        public void TokenRowShowsItsCodeAndTimerAndComesBackAfterARestart()
        {
            string dataDirectory;
            using (var host = new HostSession().Started())
            {
                dataDirectory = host.DataDirectory;
                host.Send("tap Menu");
                host.Send("tap Add Token");
                host.Send("type UserIdEntry alice");
                host.Send("type TokenKeyEntry " + Secret);
                host.Send("tap AddManualTokenButton");
                var row = Regex.Match(host.WaitFor("1. alice"), @"1\. alice  alice  (\d{6})  (\d+)s");
                Assert.True(row.Success);
                // The previous step is also accepted, because the host may have drawn its code
                // just before the window changed.
                Assert.Contains(row.Groups[1].Value, new[] { Totp(Secret, Step()), Totp(Secret, Step() - 1) });
                Assert.InRange(int.Parse(row.Groups[2].Value), 0, 30);
            }

            using (var host = new HostSession(dataDirectory))
            {
                var row = Regex.Match(host.WaitFor("1. alice"), @"1\. alice  alice  (\d{6})");
                Assert.Contains(row.Groups[1].Value, new[] { Totp(Secret, Step()), Totp(Secret, Step() - 1) });
                // The restart must raise no alert at any point in the session.
                Assert.DoesNotContain("> Alert", host.All());
            }
        }
    }
}

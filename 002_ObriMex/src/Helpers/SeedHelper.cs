using System;
using System.Security.Cryptography;
using System.Text;
using ObriMex.Services;

namespace ObriMex.Helpers
{
    /// <summary>
    /// The split-token rules. A 13-character secret holds 65 bits; it is padded to 16 characters
    /// (80 bits, the last 15 zero) and a three-digit suffix derived from the device id is written
    /// into the last two bytes. The check code tells the server that suffix and proves the seed:
    /// the suffix as three digits followed by the first three digits of the current passcode.
    /// </summary>
    public static class SeedHelper
    {
        /// <summary>
        /// "ABCDEFGHIJKLM" gives "ABCDEFGHIJKLMAAA".
        /// </summary>
        public static string GetTemporarySeed(string secret)
        {
            return secret.ToUpperInvariant() + "AAA";
        }

        /// <summary>
        /// 0 to 999: the first four bytes of the SHA-256 of the id, read big-endian, modulo 1000. A
        /// null id counts as empty.
        /// </summary>
        public static int CalculateLastThreeDigitsByDevideId(string deviceId)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(deviceId ?? string.Empty));
                var value = ((uint)hash[0] << 24) | ((uint)hash[1] << 16) | ((uint)hash[2] << 8) | hash[3];
                return (int)(value % 1000);
            }
        }

        /// <summary>
        /// Returns a copy with the suffix ORed big-endian into the last two bytes, which the padded
        /// secret leaves zero.
        /// </summary>
        public static byte[] ExpandSeed(byte[] seed, int suffix)
        {
            var expanded = (byte[])seed.Clone();
            expanded[expanded.Length - 2] |= (byte)((suffix >> 8) & 0xFF);
            expanded[expanded.Length - 1] |= (byte)(suffix & 0xFF);
            return expanded;
        }

        /// <summary>
        /// The passcode of the Base32 secret at counter first * 256 + second, so each fixed pair
        /// gives its own six digits.
        /// </summary>
        public static string GenerateSeedHash(IPasscodeService passcodeService, string secret, int first, int second)
        {
            return passcodeService.GeneratePasscode(SoftTokenBase32Helper.Base32Decode(secret), first * 256 + second);
        }

        /// <summary>
        /// Six digits: the suffix padded to three, then the first three digits of the passcode for
        /// the current period, e.g. suffix 7 and passcode 482913 give "007482".
        /// </summary>
        public static string GenerateCheckCode(IPasscodeService passcodeService, byte[] seed, int suffix, int period)
        {
            var passcode = passcodeService.GeneratePasscode(seed, passcodeService.GetCounter(period));
            return suffix.ToString("D3") + passcode.Substring(0, 3);
        }
    }
}

/*
 * Produces six-digit time-based passcodes. GetCounter turns the current Unix time into a step
 * number for a period given in seconds, and GeneratePasscode derives the code for a seed and step
 * with HMAC-SHA1.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ObriMex.Services
{
    public class PasscodeService : IPasscodeService
    {
        private long GetCurrentSeconds()
        {
            return (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        }

        public int GetCounter(int period)
        {
            // For example, 1,700,000,000 seconds with a period of 30 gives step 56,666,666. A
            // period of 0 yields infinity, which makes Convert.ToInt32 throw.
            return Convert.ToInt32(Math.Floor(Convert.ToDouble(GetCurrentSeconds()) / period));
        }

        public string GeneratePasscode(byte[] seed, int counter)
        {
            // The step is hashed as 8 bytes, most significant byte first.
            var counterBytes = BitConverter.GetBytes(Convert.ToInt64(counter));

            if (BitConverter.IsLittleEndian)
            {
                counterBytes = counterBytes.Reverse().ToArray();
            }

            using var hmac = new HMACSHA1(seed);
            var hash = hmac.ComputeHash(counterBytes);

            // The low 4 bits of the last hash byte choose where 4 bytes are read. The top bit is
            // cleared and the value is reduced modulo 1,000,000.
            var offset = hash[hash.Length - 1] & 0x0F;
            var truncatedHash = (((hash[offset] & 0x7F) << 24) | ((hash[offset + 1] & 0xFF) << 16) | ((hash[offset + 2] & 0xFF) << 8) | (hash[offset + 3] & 0xFF) & 0x7fffffff) % 1000000;

            string result = truncatedHash.ToString();

            // Shorter results are padded with leading zeros, so 4217 becomes "004217".
            if (result.Length >= 6)
            {
                return result;
            }

            var paddingString = string.Empty;

            for (var i = 1; i <= 6 - result.Length; i++)
            {
                paddingString += "0";
            }

            result = paddingString + result;

            return result;
        }
    }
}

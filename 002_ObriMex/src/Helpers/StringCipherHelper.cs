using System;
using System.Security.Cryptography;
using System.Text;

namespace ObriMex.Helpers
{
    /// <summary>
    /// AES-256-CBC with a key derived from the password by PBKDF2-SHA256 (10000 rounds). The
    /// Base64 result holds a random 16-byte salt, a random 16-byte IV, then the ciphertext.
    /// </summary>
    public static class StringCipherHelper
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(password, salt);
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                var result = new byte[SaltSize + aes.IV.Length + cipher.Length];
                salt.CopyTo(result, 0);
                aes.IV.CopyTo(result, SaltSize);
                cipher.CopyTo(result, SaltSize + aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Returns null for input that is not Base64, too short, or made with another password.
        /// </summary>
        public static string Decrypt(string cipherText, string password)
        {
            try
            {
                var data = Convert.FromBase64String(cipherText);
                using (var aes = Aes.Create())
                {
                    var salt = data.AsSpan(0, SaltSize).ToArray();
                    var iv = data.AsSpan(SaltSize, 16).ToArray();
                    aes.Key = DeriveKey(password, salt);
                    var plain = aes.DecryptCbc(data.AsSpan(SaltSize + 16).ToArray(), iv);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch
            {
                return null;
            }
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace ObriMex.Helpers
{
    /// <summary>
    /// AES-256-GCM with a key derived from the password by PBKDF2-SHA256 (10000 rounds). The
    /// Base64 result holds a random 16-byte salt, a random 12-byte nonce, the 16-byte tag, then
    /// the ciphertext; the tag makes decryption with another password fail rather than give junk.
    /// </summary>
    public static class StringCipherHelper
    {
        private const int SaltSize = 16;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string password)
        {
            var plain = Encoding.UTF8.GetBytes(plainText);
            var result = new byte[SaltSize + NonceSize + TagSize + plain.Length];
            var salt = result.AsSpan(0, SaltSize);
            var nonce = result.AsSpan(SaltSize, NonceSize);
            RandomNumberGenerator.Fill(salt);
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(DeriveKey(password, salt.ToArray()), TagSize))
            {
                aes.Encrypt(nonce, plain, result.AsSpan(SaltSize + NonceSize + TagSize), result.AsSpan(SaltSize + NonceSize, TagSize));
            }

            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Returns null for input that is not Base64, too short, altered, or made with another
        /// password.
        /// </summary>
        public static string Decrypt(string cipherText, string password)
        {
            try
            {
                var data = Convert.FromBase64String(cipherText);
                var plain = new byte[data.Length - SaltSize - NonceSize - TagSize];
                using (var aes = new AesGcm(DeriveKey(password, data.AsSpan(0, SaltSize).ToArray()), TagSize))
                {
                    aes.Decrypt(data.AsSpan(SaltSize, NonceSize), data.AsSpan(SaltSize + NonceSize + TagSize), data.AsSpan(SaltSize + NonceSize, TagSize), plain);
                }

                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception)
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

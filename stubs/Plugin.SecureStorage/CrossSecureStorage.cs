// Stand-in for Plugin.SecureStorage: the old key-value store, one AES-protected file in the app data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new SecureStorageImplementation();
    }

    public interface ISecureStorage
    {
        /// <summary>
        /// The stored value, or defaultValue when the key is not stored.
        /// </summary>
        string GetValue(string key, string defaultValue = null);

        /// <summary>
        /// Stores the value under the key, replacing any earlier one.
        /// </summary>
        bool SetValue(string key, string value);

        /// <summary>
        /// Removes the key; false when it was not stored.
        /// </summary>
        bool DeleteKey(string key);

        bool HasKey(string key);
    }

    /// <summary>
    /// Keeps every entry in securestorage.dat in the app data folder (OBRIMEX_DATA_DIR, else
    /// obrimex-data under the temp folder): the entries, one "base64(key) base64(value)" line each,
    /// encrypted with AES-CBC under a random IV (written first) and a 256-bit key kept beside it in
    /// securestorage.key.
    /// </summary>
    internal sealed class SecureStorageImplementation : ISecureStorage
    {
        private readonly object _sync = new object();

        public string GetValue(string key, string defaultValue = null)
        {
            CheckKey(key);
            lock (_sync)
            {
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public bool SetValue(string key, string value)
        {
            CheckKey(key);
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            lock (_sync)
            {
                Dictionary<string, string> entries = Load();
                entries[key] = value;
                Save(entries);
                return true;
            }
        }

        public bool DeleteKey(string key)
        {
            CheckKey(key);
            lock (_sync)
            {
                Dictionary<string, string> entries = Load();
                if (!entries.Remove(key))
                {
                    return false;
                }

                Save(entries);
                return true;
            }
        }

        public bool HasKey(string key)
        {
            CheckKey(key);
            lock (_sync)
            {
                return Load().ContainsKey(key);
            }
        }

        private static void CheckKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
        }

        private static Dictionary<string, string> Load()
        {
            var entries = new Dictionary<string, string>();
            string path = Path.Combine(Folder(), "securestorage.dat");
            if (!File.Exists(path))
            {
                return entries;
            }

            byte[] data = File.ReadAllBytes(path);
            using (Aes aes = CreateAes())
            {
                byte[] iv = data.Take(16).ToArray();
                byte[] plain = aes.DecryptCbc(data.AsSpan(16), iv);
                foreach (string line in Encoding.UTF8.GetString(plain).Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = line.Split(' ');
                    entries[FromBase64(parts[0])] = FromBase64(parts[1]);
                }
            }

            return entries;
        }

        private static void Save(Dictionary<string, string> entries)
        {
            string text = string.Concat(entries.Select(e => ToBase64(e.Key) + " " + ToBase64(e.Value) + "\n"));
            using (Aes aes = CreateAes())
            {
                byte[] iv = RandomNumberGenerator.GetBytes(16);
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv);
                File.WriteAllBytes(Path.Combine(Folder(), "securestorage.dat"), iv.Concat(cipher).ToArray());
            }
        }

        private static Aes CreateAes()
        {
            string keyPath = Path.Combine(Folder(), "securestorage.key");
            if (!File.Exists(keyPath))
            {
                File.WriteAllBytes(keyPath, RandomNumberGenerator.GetBytes(32));
            }

            Aes aes = Aes.Create();
            aes.Key = File.ReadAllBytes(keyPath);
            return aes;
        }

        private static string ToBase64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static string FromBase64(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

        private static string Folder()
        {
            string folder = Environment.GetEnvironmentVariable("OBRIMEX_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "obrimex-data");
            }

            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

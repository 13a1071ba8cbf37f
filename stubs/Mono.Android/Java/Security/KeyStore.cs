// Stand-in for Mono.Android: java.security.KeyStore of type "AndroidKeyStore", whose keys live in a file in the app data folder.
using Android.Security.Keystore;

namespace Java.Security
{
    public class KeyStore : Java.Lang.Object
    {
        bool _loaded;

        KeyStore()
        {
        }

        public interface ILoadStoreParameter
        {
        }

        public static KeyStore GetInstance(string type)
        {
            if (type != AndroidKeyStoreFile.Name)
            {
                throw new KeyStoreException($"{type} not found");
            }

            return new KeyStore();
        }

        public void Load(ILoadStoreParameter param)
        {
            _loaded = true;
        }

        public bool IsKeyEntry(string alias)
        {
            EnsureLoaded();
            return AndroidKeyStoreFile.Find(alias) != null;
        }

        /// <summary>
        /// The key under the alias, or null when there is none.
        /// </summary>
        public IKey GetKey(string alias, char[] password)
        {
            EnsureLoaded();
            return AndroidKeyStoreFile.Find(alias);
        }

        public void DeleteEntry(string alias)
        {
            EnsureLoaded();
            AndroidKeyStoreFile.Delete(alias);
        }

        void EnsureLoaded()
        {
            if (!_loaded)
            {
                throw new KeyStoreException("Uninitialized keystore");
            }
        }
    }
}

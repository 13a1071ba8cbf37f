/*
 * Wraps an AES/CBC/PKCS7 cipher in a fingerprint CryptoObject, backed by an Android keystore key
 * that requires user authentication. BuildCryptoObject gets or creates the key and initializes a
 * cipher for encryption. If Android reports the key permanently invalidated, as happens when new
 * fingerprints are enrolled, the key is recreated once.
 */
using Android.OS;
using Android.Security.Keystore;
using AndroidX.Core.Hardware.Fingerprint;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;

namespace ObriMex.Droid.Services
{
    public class FingerprintCryptoObjectHelper
    {
        private static readonly string KEY_NAME = "lorvilin.softtoken.android.fingerprint_authentication_key";
        private static readonly string KEYSTORE_NAME = "AndroidKeyStore";
        private static readonly string KEY_ALGORITHM = KeyProperties.KeyAlgorithmAes;
        private static readonly string BLOCK_MODE = KeyProperties.BlockModeCbc;
        private static readonly string ENCRYPTION_PADDING = KeyProperties.EncryptionPaddingPkcs7;
        /// <summary>
        /// Yields "AES/CBC/PKCS7Padding", the transformation format Cipher.GetInstance expects.
        /// </summary>
        private static readonly string TRANSFORMATION = KEY_ALGORITHM + "/" + BLOCK_MODE + "/" + ENCRYPTION_PADDING;

        private readonly KeyStore _keystore;

        public FingerprintCryptoObjectHelper()
        {
            this._keystore = KeyStore.GetInstance(KEYSTORE_NAME);
            // The Android keystore must be loaded before entries can be read; it takes no stream
            // or password, hence null.
            this._keystore.Load(null);
        }

        public FingerprintManagerCompat.CryptoObject BuildCryptoObject()
        {
            var cipher = this.CreateCipher();
            return new FingerprintManagerCompat.CryptoObject(cipher);
        }

        private Cipher CreateCipher(bool retry = true)
        {
            var key = this.GetKey();
            var cipher = Cipher.GetInstance(TRANSFORMATION);
            try
            {
                // Init throws KeyPermanentlyInvalidatedException when the authentication-bound key
                // has been invalidated by the system.
                cipher.Init(CipherMode.EncryptMode, key);
            }
            catch (KeyPermanentlyInvalidatedException e)
            {
                _keystore.DeleteEntry(KEY_NAME);
                if (retry)
                {
                    // The retry flag limits recovery to one new key; a second invalidation ends in
                    // the exception below.
                    return this.CreateCipher(false);
                }
                else
                {
                    throw new System.Exception("Could not create the cipher for fingerprint authentication.", e);
                }
            }

            return cipher;
        }

        private IKey GetKey()
        {
            // A missing key is generated on demand. A failed read regenerates it under the same
            // name and reads once more, and a second failure propagates to the caller.
            if (!_keystore.IsKeyEntry(KEY_NAME))
            {
                CreateKey();
            }

            try
            {
                return _keystore.GetKey(KEY_NAME, null);
            }
            catch
            {
                CreateKey();
                return _keystore.GetKey(KEY_NAME, null);
            }
        }

        private void CreateKey()
        {
            KeyGenerator keyGen = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEYSTORE_NAME);
            // Requiring user authentication means the key, and so the cipher, is usable only after
            // the user authenticates, which ties it to the fingerprint check.
            var parameterSpec = new KeyGenParameterSpec.Builder(KEY_NAME,
                                                KeyStorePurpose.Decrypt | KeyStorePurpose.Encrypt)
                                                .SetBlockModes(BLOCK_MODE)
                                                .SetEncryptionPaddings(ENCRYPTION_PADDING)
                                                .SetUserAuthenticationRequired(true)
                                                .Build();

            keyGen.Init(parameterSpec);
            keyGen.GenerateKey();
        }
    }
}

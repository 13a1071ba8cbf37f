/*
 * Stores string values encrypted on disk, one file per key under the app data folder's "secure"
 * directory, using an AES key held in the Android keystore. Set and Get run on the thread pool,
 * and each builds a fresh AES/GCM cipher through GetKey, which creates the key on first use. Each
 * file holds the IV length, the IV and the ciphertext, so Get can split them apart again. The
 * public methods log or swallow their errors and give null, false or nothing instead of throwing.
 */
using Android.Security.Keystore;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;
using ObriMex.Core;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObriMex.Droid.Services
{
    public class AndroidSecureStorage
    {
        private static readonly string KEY_NAME = "lorvilin.softtoken.android.storage_key";
        private static readonly string KEYSTORE_NAME = "AndroidKeyStore";
        private static readonly string KEY_ALGORITHM = "AES";
        private static readonly string BLOCK_MODE = "GCM";
        private static readonly string ENCRYPTION_PADDING = "NoPadding";
        private static readonly string TRANSFORMATION = $"{KEY_ALGORITHM}/{BLOCK_MODE}/{ENCRYPTION_PADDING}";

        private readonly KeyStore _keystore;
        private readonly string _storePath;

        public AndroidSecureStorage()
        {
            _keystore = KeyStore.GetInstance(KEYSTORE_NAME);
            // The Android keystore is loaded with null parameters before its entries can be
            // queried.
            _keystore.Load(null);

            _storePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, "secure");

            try
            {
                // A failure to create the folder is ignored here; it then shows up as logged write
                // failures in Set and as null results from Get.
                if (!Directory.Exists(_storePath))
                {
                    Directory.CreateDirectory(_storePath);
                }
            }
            catch
            {
            }
        }

        #region Public methods

        public Task Set(string key, string value)
        {
            return Task.Run(() =>
            {
                // A blank key writes nothing. A null value makes GetBytes throw inside the try, so
                // it is only logged.
                if (String.IsNullOrWhiteSpace(key))
                {
                    return;
                }

                try
                {
                    var destFile = System.IO.Path.Combine(_storePath, MakeSafeFilename(key));
                    var cipher = CreateEncryptCipher();
                    // The keystore chooses the IV during Init, so it is read back here and stored
                    // with the data.
                    var iv = cipher.GetIV();

                    // First encode the length of the iv, so we can split them up when decrypting.
                    var ivLen = BitConverter.GetBytes(iv.Length);

                    // Encrypt the string.
                    var encryptedData = cipher.DoFinal(Encoding.Default.GetBytes(value));

                    // Then combine the IV-Length, IV and then encrypted data.
                    File.WriteAllBytes(destFile, ivLen.Concat(iv).Concat(encryptedData).ToArray());
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to Set value", ex);
                }
            });
        }

        public Task<string> Get(string key)
        {
            return Task.Run(() =>
            {
                if (String.IsNullOrWhiteSpace(key))
                {
                    return null;
                }

                try
                {
                    var sourceFile = System.IO.Path.Combine(_storePath, MakeSafeFilename(key));
                    // Read encrypted bytes.
                    var encrypted = File.ReadAllBytes(sourceFile);

                    // Get IV-Length, IV and Encrypted data.
                    var ivLen = BitConverter.ToInt32(encrypted, 0);
                    // Example: with a 12-byte IV, bytes 0 to 3 hold the length 12, bytes 4 to 15
                    // hold the IV, and the rest, from byte 16, is the ciphertext with its GCM tag.
                    var iv = encrypted.Skip(4).Take(ivLen).ToArray();
                    var toDecrypt = encrypted.Skip(4 + ivLen).ToArray();

                    // Create our decryption cipher from the IV.
                    var cipher = CreateDecryptCipher(iv);

                    // Decrypt.
                    var decryptedData = cipher.DoFinal(toDecrypt);

                    // Return encoded.
                    return Encoding.Default.GetString(decryptedData);
                }
                catch (Exception ex)
                {
                    // A missing file, a damaged layout and ciphertext that fails the GCM tag check
                    // all end here, and the caller gets null.
                    Log.Error("Failed to Get value", ex);
                }
                return null;
            });
        }

        public Task<bool> DeleteKey(string key)
        {
            return Task.Run(() =>
            {
                try
                {
                    var destFile = System.IO.Path.Combine(_storePath, MakeSafeFilename(key));
                    // Returns true only when a file existed and was removed; a missing file and
                    // any I/O error both give false.
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
                return false;
            });
        }

        public bool HasKey(string key)
        {
            try
            {
                var destFile = System.IO.Path.Combine(_storePath, MakeSafeFilename(key));
                // Only checks that a file exists; it does not show that the value can still be
                // decrypted.
                return File.Exists(destFile);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private methods

        private static string MakeSafeFilename(string filename)
        {
            // Each invalid file name character becomes '-', so the key "a/b" is stored as "a-b"
            // and shares its file with the key "a-b".
            return Path.GetInvalidFileNameChars().Aggregate(filename, (current, c) => current.Replace(c, '-'));
        }

        private Cipher CreateEncryptCipher(bool retry = true)
        {
            var key = GetKey();

            var cipher = Cipher.GetInstance(TRANSFORMATION);

            try
            {
                cipher.Init(CipherMode.EncryptMode, key);
            }
            catch (KeyPermanentlyInvalidatedException e)
            {
                // The invalidated key is deleted so that GetKey generates a new one. The retry
                // flag limits this to one attempt; after that the exception is wrapped and thrown.
                _keystore.DeleteEntry(KEY_NAME);
                if (retry)
                {
                    return CreateEncryptCipher(false);
                }
                else
                {
                    throw new Exception("Could not create the cipher for encryption", e);
                }
            }

            return cipher;
        }

        private Cipher CreateDecryptCipher(byte[] iv, bool retry = true)
        {
            var key = GetKey();

            var cipher = Cipher.GetInstance(TRANSFORMATION);

            try
            {
                // 128 is the GCM authentication tag length in bits, and the IV must be the one
                // stored by Set.
                cipher.Init(CipherMode.DecryptMode, key, new GCMParameterSpec(128, iv));
            }
            catch (KeyPermanentlyInvalidatedException e)
            {
                // Once the key is replaced, data encrypted under the old key no longer decrypts,
                // so DoFinal fails in Get and Get returns null.
                _keystore.DeleteEntry(KEY_NAME);
                if (retry)
                {
                    return CreateDecryptCipher(iv, false);
                }
                else
                {
                    throw new Exception("Could not create the cipher for decryption", e);
                }
            }

            return cipher;
        }

        private IKey GetKey()
        {
            if (!_keystore.IsKeyEntry(KEY_NAME))
            {
                CreateKey();
            }

            try
            {
                // If reading the entry throws, the key is generated again under the same alias and
                // read once more, with no further catch.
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
            // Create new key.
            var keyGenerator = KeyGenerator.GetInstance(KEY_ALGORITHM, KEYSTORE_NAME);
            // The key is limited to encryption and decryption with GCM and no padding, which
            // matches TRANSFORMATION.
            var builder = new KeyGenParameterSpec.Builder(KEY_NAME, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                .SetBlockModes(BLOCK_MODE)
                .SetEncryptionPaddings(ENCRYPTION_PADDING);
            
            keyGenerator.Init(builder.Build());

            // Generate key.
            keyGenerator.GenerateKey();
        }

        #endregion
    }
}

// Stand-in for Mono.Android: Android.Security.Keystore, key specs and the AndroidKeyStore file in the app data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Java.Security;
using Java.Security.Spec;
using Javax.Crypto;
using CipherMode = Javax.Crypto.CipherMode;

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2,
    }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeCbc = "CBC";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    /// <summary>
    /// Thrown when a key bound to the user's authentication can no longer be used: the secure lock
    /// screen was turned off or the enrolled fingerprints changed since it was made.
    /// </summary>
    public class KeyPermanentlyInvalidatedException : InvalidKeyException
    {
        public KeyPermanentlyInvalidatedException()
            : base("Key permanently invalidated")
        {
        }
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        KeyGenParameterSpec(Builder builder)
        {
            KeystoreAlias = builder.Alias;
            Purposes = builder.Purposes;
            BlockModes = builder.Modes.ToArray();
            EncryptionPaddings = builder.Paddings.ToArray();
            IsUserAuthenticationRequired = builder.UserAuthentication;
        }

        public string KeystoreAlias { get; }

        public KeyStorePurpose Purposes { get; }

        public string[] BlockModes { get; }

        public string[] EncryptionPaddings { get; }

        public bool IsUserAuthenticationRequired { get; }

        public sealed class Builder : Java.Lang.Object
        {
            internal readonly string Alias;
            internal readonly KeyStorePurpose Purposes;
            internal string[] Modes = new string[0];
            internal string[] Paddings = new string[0];
            internal bool UserAuthentication;

            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                // Null or empty aliases are taken here; Android's builder throws.
                Alias = keystoreAlias;
                Purposes = purposes;
            }

            public Builder SetBlockModes(params string[] blockModes)
            {
                Modes = blockModes ?? new string[0];
                return this;
            }

            public Builder SetEncryptionPaddings(params string[] paddings)
            {
                Paddings = paddings ?? new string[0];
                return this;
            }

            public Builder SetUserAuthenticationRequired(bool required)
            {
                UserAuthentication = required;
                return this;
            }

            public KeyGenParameterSpec Build()
            {
                return new KeyGenParameterSpec(this);
            }
        }
    }

    /// <summary>
    /// A secret key held in AndroidKeyStore: its material never leaves the store (GetEncoded gives
    /// null); ciphers reach it directly.
    /// </summary>
    internal sealed class AndroidKeyStoreSecretKey : Java.Lang.Object, ISecretKey
    {
        public string Alias;
        public byte[] Material;
        public KeyStorePurpose Purposes;
        public string[] BlockModes;
        public string[] Paddings;
        public bool UserAuthentication;
        public bool MadeWithFingerprints;

        public byte[] GetEncoded()
        {
            return null;
        }

        public void CheckUse(CipherMode mode, string blockMode, string padding)
        {
            // Only a change between having and not having an enrolled fingerprint counts here;
            // Android also invalidates such a key when another fingerprint is enrolled while some
            // already exist.
            if (UserAuthentication && (!Android.App.DeviceHost.ScreenLockEnabled || MadeWithFingerprints != Android.App.DeviceHost.FingerprintEnrolled))
            {
                throw new KeyPermanentlyInvalidatedException();
            }

            var purpose = mode == CipherMode.EncryptMode ? KeyStorePurpose.Encrypt : KeyStorePurpose.Decrypt;
            if ((Purposes & purpose) == 0)
            {
                throw new InvalidKeyException($"Key {Alias} is not authorized for {purpose}");
            }

            if (!BlockModes.Any(m => m.Equals(blockMode, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidKeyException($"Incompatible block mode: {blockMode}. Allowed: {string.Join(", ", BlockModes)}");
            }

            if (!Paddings.Any(p => p.Equals(padding, StringComparison.OrdinalIgnoreCase)
                || (p.Equals(KeyProperties.EncryptionPaddingPkcs7, StringComparison.OrdinalIgnoreCase) && padding.Equals("PKCS5Padding", StringComparison.OrdinalIgnoreCase))))
            {
                throw new InvalidKeyException($"Incompatible padding scheme: {padding}. Allowed: {string.Join(", ", Paddings)}");
            }
        }
    }

    /// <summary>
    /// The store behind "AndroidKeyStore": &lt;DataDir&gt;/keystore/AndroidKeyStore.xml, one &lt;key&gt;
    /// element per alias with its AES material in base64, so keys outlive the process.
    /// </summary>
    internal static class AndroidKeyStoreFile
    {
        public const string Name = "AndroidKeyStore";

        static readonly object Gate = new object();
        static Dictionary<string, AndroidKeyStoreSecretKey> _keys;

        static string FilePath => Path.Combine(Android.App.DeviceHost.DataDirectory, "keystore", "AndroidKeyStore.xml");

        public static AndroidKeyStoreSecretKey Find(string alias)
        {
            lock (Gate)
            {
                return Keys.TryGetValue(alias, out var key) ? key : null;
            }
        }

        public static void Delete(string alias)
        {
            lock (Gate)
            {
                if (Keys.Remove(alias))
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Nothing is checked here before an authentication-bound key is made; Android refuses to
        /// generate one without a secure lock screen.
        /// </summary>
        public static AndroidKeyStoreSecretKey Create(KeyGenParameterSpec spec)
        {
            // The material is always 32 bytes, a 256-bit key, here; Android's AES default, with no
            // size set, is 128 bits.
            var key = new AndroidKeyStoreSecretKey
            {
                Alias = spec.KeystoreAlias,
                Material = RandomNumberGenerator.GetBytes(32),
                Purposes = spec.Purposes,
                BlockModes = spec.BlockModes,
                Paddings = spec.EncryptionPaddings,
                UserAuthentication = spec.IsUserAuthenticationRequired,
                MadeWithFingerprints = Android.App.DeviceHost.FingerprintEnrolled,
            };

            lock (Gate)
            {
                Keys[key.Alias] = key;
                Save();
            }

            return key;
        }

        static Dictionary<string, AndroidKeyStoreSecretKey> Keys
        {
            get
            {
                if (_keys == null)
                {
                    _keys = new Dictionary<string, AndroidKeyStoreSecretKey>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var element in XDocument.Load(FilePath).Root.Elements("key"))
                        {
                            var key = new AndroidKeyStoreSecretKey
                            {
                                Alias = (string)element.Attribute("alias"),
                                Material = Convert.FromBase64String(element.Value.Trim()),
                                Purposes = (KeyStorePurpose)(int)element.Attribute("purposes"),
                                BlockModes = Split((string)element.Attribute("blockModes")),
                                Paddings = Split((string)element.Attribute("paddings")),
                                UserAuthentication = (bool?)element.Attribute("userAuthentication") ?? false,
                                MadeWithFingerprints = (bool?)element.Attribute("fingerprints") ?? false,
                            };
                            _keys[key.Alias] = key;
                        }
                    }
                }

                return _keys;
            }
        }

        static string[] Split(string value)
        {
            return string.IsNullOrEmpty(value) ? new string[0] : value.Split(',');
        }

        static void Save()
        {
            var root = new XElement("keystore",
                _keys.Values.Select(k => new XElement("key",
                    new XAttribute("alias", k.Alias),
                    new XAttribute("purposes", (int)k.Purposes),
                    new XAttribute("blockModes", string.Join(",", k.BlockModes)),
                    new XAttribute("paddings", string.Join(",", k.Paddings)),
                    new XAttribute("userAuthentication", k.UserAuthentication),
                    new XAttribute("fingerprints", k.MadeWithFingerprints),
                    Convert.ToBase64String(k.Material))));
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var temp = FilePath + ".tmp";
            File.WriteAllText(temp, root.ToString() + "\n", new UTF8Encoding(false));
            File.Move(temp, FilePath, true);
        }
    }
}

// Stand-in for Mono.Android: javax.crypto key generation, secret keys and parameter specs.
using System;
using Android.Security.Keystore;
using Java.Security;
using Java.Security.Spec;

namespace Javax.Crypto
{
    public interface ISecretKey : IKey
    {
    }

    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2,
    }

    public class BadPaddingException : GeneralSecurityException
    {
        public BadPaddingException(string message)
            : base(message)
        {
        }
    }

    public class AEADBadTagException : BadPaddingException
    {
        public AEADBadTagException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Generates AES keys into AndroidKeyStore from a KeyGenParameterSpec.
    /// </summary>
    public class KeyGenerator : Java.Lang.Object
    {
        KeyGenParameterSpec _spec;

        KeyGenerator()
        {
        }

        public static KeyGenerator GetInstance(string algorithm, string provider)
        {
            if (provider != AndroidKeyStoreFile.Name)
            {
                throw new NoSuchProviderException(provider);
            }

            // Only AES keys can be made here, whereas Android's AndroidKeyStore KeyGenerator also
            // offers HMAC algorithms such as HmacSHA256.
            if (!string.Equals(algorithm, KeyProperties.KeyAlgorithmAes, StringComparison.OrdinalIgnoreCase))
            {
                throw new NoSuchAlgorithmException($"{algorithm} KeyGenerator not available");
            }

            return new KeyGenerator();
        }

        public void Init(IAlgorithmParameterSpec @params)
        {
            _spec = @params as KeyGenParameterSpec ?? throw new InvalidAlgorithmParameterException("Only KeyGenParameterSpec is supported");
        }

        /// <summary>
        /// A key that needs the user's authentication can only be made while a secure lock screen is on.
        /// </summary>
        public ISecretKey GenerateKey()
        {
            if (_spec == null)
            {
                throw new Java.Lang.IllegalStateException("Not initialized");
            }

            if (_spec.IsUserAuthenticationRequired && !Android.App.DeviceHost.ScreenLockEnabled)
            {
                throw new Java.Lang.IllegalStateException("Secure lock screen must be enabled to create keys requiring user authentication");
            }

            return AndroidKeyStoreFile.Create(_spec);
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class GCMParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        readonly byte[] _iv;

        public GCMParameterSpec(int tLen, byte[] src)
        {
            TLen = tLen;
            // A null src gives a NullReferenceException and a negative tLen is kept, where
            // javax.crypto's GCMParameterSpec throws IllegalArgumentException for both.
            _iv = (byte[])src.Clone();
        }

        public int TLen { get; }

        public byte[] GetIV()
        {
            return (byte[])_iv.Clone();
        }
    }

    public class IvParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        readonly byte[] _iv;

        public IvParameterSpec(byte[] iv)
        {
            _iv = (byte[])iv.Clone();
        }

        public byte[] GetIV()
        {
            return (byte[])_iv.Clone();
        }
    }
}

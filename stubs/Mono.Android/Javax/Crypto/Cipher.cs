// Stand-in for Mono.Android: javax.crypto.Cipher doing AES/GCM/NoPadding and AES/CBC/PKCS7Padding for real.
using System;
using System.Linq;
using System.Security.Cryptography;
using Android.Security.Keystore;
using Java.Security;
using Java.Security.Spec;
using Javax.Crypto.Spec;

namespace Javax.Crypto
{
    /// <summary>
    /// In encrypt mode the cipher picks a random IV (12 bytes for GCM, 16 for CBC), read with GetIV.
    /// GCM output is the ciphertext followed by the tag. A key from AndroidKeyStore only works with the
    /// block modes, paddings and purposes it was made for.
    /// </summary>
    public class Cipher : Java.Lang.Object
    {
        readonly string _blockMode;
        readonly string _padding;
        CipherMode _mode;
        byte[] _key;
        byte[] _iv;
        int _tagBits = 128;
        bool _ivUsed;

        Cipher(string transformation, string blockMode, string padding)
        {
            Algorithm = transformation;
            _blockMode = blockMode;
            _padding = padding;
        }

        public string Algorithm { get; }

        public static Cipher GetInstance(string transformation)
        {
            // Only AES with GCM/NoPadding or CBC with PKCS7Padding or PKCS5Padding is recognised;
            // other transformations Android provides, such as AES/ECB/PKCS5Padding, throw
            // NoSuchAlgorithmException here.
            var parts = transformation.Split('/');
            if (parts.Length == 3 && parts[0].Equals("AES", StringComparison.OrdinalIgnoreCase))
            {
                var mode = parts[1].ToUpperInvariant();
                var padding = parts[2];
                if ((mode == "GCM" && padding.Equals("NoPadding", StringComparison.OrdinalIgnoreCase))
                    || (mode == "CBC" && (padding.Equals("PKCS7Padding", StringComparison.OrdinalIgnoreCase) || padding.Equals("PKCS5Padding", StringComparison.OrdinalIgnoreCase))))
                {
                    return new Cipher(transformation, mode, padding);
                }
            }

            throw new NoSuchAlgorithmException($"Cannot find any provider supporting {transformation}");
        }

        public void Init(CipherMode opmode, IKey key)
        {
            Init(opmode, key, null);
        }

        public void Init(CipherMode opmode, IKey key, IAlgorithmParameterSpec @params)
        {
            if (key is AndroidKeyStoreSecretKey stored)
            {
                stored.CheckUse(opmode, _blockMode, _padding);
                _key = stored.Material;
            }
            else
            {
                _key = key?.GetEncoded() ?? throw new InvalidKeyException("No key material");
            }

            _mode = opmode;
            _tagBits = 128;
            _ivUsed = false;

            var ivLength = _blockMode == "GCM" ? 12 : 16;
            switch (@params)
            {
                case GCMParameterSpec gcm when _blockMode == "GCM":
                    _iv = gcm.GetIV();
                    _tagBits = gcm.TLen;
                    break;
                case IvParameterSpec iv when _blockMode == "CBC":
                    _iv = iv.GetIV();
                    break;
                case null when opmode == CipherMode.EncryptMode:
                    _iv = RandomNumberGenerator.GetBytes(ivLength);
                    break;
                default:
                    throw new InvalidAlgorithmParameterException(@params == null ? "IV required when decrypting" : $"Unsupported parameters for {Algorithm}");
            }
        }

        public byte[] GetIV()
        {
            return (byte[])_iv?.Clone();
        }

        public byte[] DoFinal(byte[] input)
        {
            if (_key == null)
            {
                throw new Java.Lang.IllegalStateException("Cipher not initialized");
            }

            return _blockMode == "GCM" ? Gcm(input) : Cbc(input);
        }

        byte[] Gcm(byte[] input)
        {
            var tagLength = _tagBits / 8;
            using (var gcm = new AesGcm(_key, tagLength))
            {
                if (_mode == CipherMode.EncryptMode)
                {
                    if (_ivUsed)
                    {
                        throw new Java.Lang.IllegalStateException("IV has already been used. Reusing IV in encryption mode violates security best practice.");
                    }

                    _ivUsed = true;
                    var cipherText = new byte[input.Length];
                    var tag = new byte[tagLength];
                    gcm.Encrypt(_iv, input, cipherText, tag);
                    return cipherText.Concat(tag).ToArray();
                }

                if (input.Length < tagLength)
                {
                    throw new AEADBadTagException("Input too short");
                }

                var body = input.Take(input.Length - tagLength).ToArray();
                var plain = new byte[body.Length];
                try
                {
                    gcm.Decrypt(_iv, body, input.Skip(body.Length).ToArray(), plain);
                }
                catch (CryptographicException e)
                {
                    throw new AEADBadTagException(e.Message);
                }

                return plain;
            }
        }

        byte[] Cbc(byte[] input)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                if (_mode == CipherMode.EncryptMode)
                {
                    return aes.EncryptCbc(input, _iv, PaddingMode.PKCS7);
                }

                try
                {
                    return aes.DecryptCbc(input, _iv, PaddingMode.PKCS7);
                }
                catch (CryptographicException e)
                {
                    throw new BadPaddingException(e.Message);
                }
            }
        }
    }
}

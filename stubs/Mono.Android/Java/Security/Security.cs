// Stand-in for Mono.Android: java.security keys, exceptions and parameter specs.
namespace Java.Security
{
    /// <summary>
    /// Only GetEncoded; Java's Key also has getAlgorithm and getFormat.
    /// </summary>
    public interface IKey
    {
        byte[] GetEncoded();
    }

    /// <summary>
    /// Only the message constructor; Java's also takes none or a cause.
    /// </summary>
    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message)
            : base(message)
        {
        }
    }

    public class KeyException : GeneralSecurityException
    {
        public KeyException(string message)
            : base(message)
        {
        }
    }

    public class InvalidKeyException : KeyException
    {
        public InvalidKeyException(string message)
            : base(message)
        {
        }
    }

    public class KeyStoreException : GeneralSecurityException
    {
        public KeyStoreException(string message)
            : base(message)
        {
        }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException(string message)
            : base(message)
        {
        }
    }

    public class NoSuchProviderException : GeneralSecurityException
    {
        public NoSuchProviderException(string message)
            : base(message)
        {
        }
    }

    public class InvalidAlgorithmParameterException : GeneralSecurityException
    {
        public InvalidAlgorithmParameterException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec
    {
    }
}

// Stand-in for Mono.Android: the Java exceptions the stand-ins throw.
namespace Java.Lang
{
    /// <summary>
    /// Only the message is kept; unlike Mono.Android's throwables, these have no Java-side object
    /// or handle.
    /// </summary>
    public class Throwable : System.Exception
    {
        public Throwable(string message)
            : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message)
            : base(message)
        {
        }
    }

    public class Error : Throwable
    {
        public Error(string message)
            : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message)
            : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message)
            : base(message)
        {
        }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message)
            : base(message)
        {
        }
    }

    public class NoSuchMethodError : Error
    {
        public NoSuchMethodError(string message)
            : base(message)
        {
        }
    }

    public class NoSuchFieldError : Error
    {
        public NoSuchFieldError(string message)
            : base(message)
        {
        }
    }
}

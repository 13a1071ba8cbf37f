// Stand-in for Mono.Android: Android.Runtime, the glue a Java binding is generated against.
using System;
using Java.Interop;

namespace Android.Runtime
{
    /// <summary>
    /// Who releases a handle handed to a managed peer.
    /// </summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    /// <summary>
    /// Names the Java member a managed member binds to; DoNotGenerateAcw marks a binding of an
    /// existing Java class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }

        public string Signature { get; set; }

        public string Connector { get; set; }

        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>
    /// Marks an int parameter or result that carries an Android enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// The peer members of Xamarin.Android bindings.
    /// </summary>
    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType)
            : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public static class JNIEnv
    {
        /// <summary>
        /// The string behind a handle; with a transferred reference the handle is released.
        /// </summary>
        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            if (value == IntPtr.Zero)
            {
                return null;
            }

            var text = JavaHeap.Get(value)?.ToString();
            if (transfer == JniHandleOwnership.TransferLocalRef || transfer == JniHandleOwnership.TransferGlobalRef)
            {
                JavaHeap.Remove(value);
            }

            return text;
        }

        public static IntPtr NewString(string text)
        {
            return JavaHeap.Add(text);
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Java calls these delegates directly here, so they need no wrapping.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg)
        {
            return dlg;
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Resource ids are fixed at build time here; nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }

    public interface IJavaObject : IDisposable
    {
    }
}

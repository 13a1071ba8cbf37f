// Stand-in for Mono.Android: java.lang.Object, the base of every managed peer of a Java object, and java.lang.CharSequence.
using System;
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    /// <summary>
    /// A binding of an existing Java class (a [Register(..., DoNotGenerateAcw = true)] type) gets its
    /// handle from the binding's constructor; any other type is its own Java-side object and gets a
    /// handle the first time one is asked for.
    /// </summary>
    public class Object : IJavaObject, IJavaPeerable
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));

        readonly bool _ownJavaSide;
        IntPtr _handle;

        public Object()
        {
            _ownJavaSide = true;
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero)
            {
                SetHandle(handle, transfer);
            }
            else
            {
                _ownJavaSide = !IsBinding(GetType());
            }
        }

        public IntPtr Handle
        {
            get
            {
                lock (this)
                {
                    if (_handle == IntPtr.Zero && _ownJavaSide)
                    {
                        _handle = JavaHeap.Add(this);
                        JavaHeap.SetPeer(_handle, this);
                    }

                    return _handle;
                }
            }
        }

        public JniObjectReference PeerReference => new JniObjectReference(Handle);

        public virtual JniPeerMembers JniPeerMembers => _members;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Object);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            lock (this)
            {
                _handle = value;
            }

            if (value != IntPtr.Zero)
            {
                JavaHeap.SetPeer(value, this);
            }
        }

        /// <summary>
        /// The managed peer of a handle; a handle without one gets a new peer of T built with T's
        /// (IntPtr, JniHandleOwnership) constructor.
        /// </summary>
        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer)
            where T : class
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            if (JavaHeap.GetPeer(handle) is T peer)
            {
                return peer;
            }

            if (JavaHeap.Get(handle) is T self)
            {
                return self;
            }

            var constructor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
            return (T)constructor?.Invoke(new object[] { handle, transfer });
        }

        public void Dispose()
        {
            lock (this)
            {
                if (_ownJavaSide && _handle != IntPtr.Zero)
                {
                    JavaHeap.Remove(_handle);
                    _handle = IntPtr.Zero;
                }
            }
        }

        static bool IsBinding(Type type)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                var register = t.GetCustomAttribute<RegisterAttribute>(false);
                if (register != null && register.DoNotGenerateAcw)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// java.lang.CharSequence; a text's ToString gives its characters.
    /// </summary>
    public interface ICharSequence
    {
    }
}

// Stand-in for Mono.Android: a Java class, resolved to its managed stand-in when first used.
using System;
using System.Reflection;

namespace Java.Interop
{
    public sealed class JniType
    {
        readonly Assembly _bindingAssembly;
        Type _standIn;
        IntPtr _handle;

        internal JniType(string name, Assembly bindingAssembly)
        {
            Name = name;
            _bindingAssembly = bindingAssembly;
        }

        public string Name { get; }

        public JniObjectReference PeerReference
        {
            get
            {
                lock (this)
                {
                    if (_handle == IntPtr.Zero)
                    {
                        _handle = JavaHeap.Add(StandIn);
                    }

                    return new JniObjectReference(_handle);
                }
            }
        }

        /// <summary>
        /// Resolved on first use, not at construction as Java.Interop's JniType does.
        /// </summary>
        internal Type StandIn => _standIn ?? (_standIn = JavaHeap.FindClass(Name, _bindingAssembly));
    }
}

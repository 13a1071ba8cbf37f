// Stand-in for Mono.Android: constructors and instance methods of a bound Java class, run on its managed stand-in.
using System;

namespace Java.Interop
{
    public sealed class JniInstanceMethods
    {
        readonly JniPeerMembers _members;

        internal JniInstanceMethods(JniPeerMembers members)
        {
            _members = members;
        }

        /// <summary>
        /// Builds the Java-side object: the stand-in's constructor whose parameters match the
        /// signature, given the arguments the signature describes. Returns its new handle.
        /// </summary>
        public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
        {
            var args = JniCall.ReadArguments(constructorSignature, parameters);
            var instance = JniCall.Construct(_members.JniPeerType.StandIn, args);
            return new JniObjectReference(JavaHeap.Add(instance));
        }

        /// <summary>
        /// The stand-in was fully built by StartCreateInstance; this binds the peer's handle.
        /// </summary>
        public unsafe void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
        {
            if (self is Java.Lang.Object peer && peer.Handle != IntPtr.Zero)
            {
                JavaHeap.SetPeer(peer.Handle, peer);
            }
        }

        public unsafe int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            return Convert.ToInt32(Invoke(encodedMember, self, parameters));
        }

        public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            return new JniObjectReference(JavaHeap.Add(Invoke(encodedMember, self, parameters)));
        }

        unsafe object Invoke(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            JniCall.Split(encodedMember, out var name, out var signature);
            var target = JavaHeap.Get(self?.PeerReference.Handle ?? IntPtr.Zero);
            if (target == null)
            {
                throw new NullReferenceException($"Attempt to invoke {_members.JniPeerTypeName}.{name} on a null object reference");
            }

            var args = JniCall.ReadArguments(signature, parameters);
            return JniCall.InvokeMethod(target, name, args);
        }
    }
}

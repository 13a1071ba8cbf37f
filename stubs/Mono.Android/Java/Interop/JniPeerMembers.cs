// Stand-in for Mono.Android: the members of one bound Java class, reached by JNI name and signature.
using System;

namespace Java.Interop
{
    public class JniPeerMembers
    {
        JniType _type;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(this);
            StaticFields = new JniStaticFields(this);
        }

        public string JniPeerTypeName { get; }

        public Type ManagedPeerType { get; }

        public JniType JniPeerType => _type ?? (_type = new JniType(JniPeerTypeName, ManagedPeerType?.Assembly));

        public JniInstanceMethods InstanceMethods { get; }

        public JniStaticFields StaticFields { get; }
    }
}

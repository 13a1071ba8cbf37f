// Stand-in for Mono.Android: static fields of a bound Java class, read from its managed stand-in.
using System;
using System.Reflection;

namespace Java.Interop
{
    public sealed class JniStaticFields
    {
        readonly JniPeerMembers _members;

        internal JniStaticFields(JniPeerMembers members)
        {
            _members = members;
        }

        public bool GetBooleanValue(string encodedMember)
        {
            return Convert.ToBoolean(GetValue(encodedMember));
        }

        object GetValue(string encodedMember)
        {
            // Only the name before the dot is used, so the field's type signature is never
            // checked, and non-public members are found as well.
            var name = encodedMember.Split('.')[0];
            var type = _members.JniPeerType.StandIn;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

            var field = type.GetField(name, flags);
            if (field != null)
            {
                return field.GetValue(null);
            }

            var property = type.GetProperty(name, flags);
            if (property != null)
            {
                return property.GetValue(null);
            }

            throw new Java.Lang.NoSuchFieldError($"{_members.JniPeerTypeName}.{name}");
        }
    }
}

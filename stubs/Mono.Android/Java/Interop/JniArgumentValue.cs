// Stand-in for Mono.Android: one argument of a JNI call, read by the call's signature.
using System;
using System.Runtime.InteropServices;

namespace Java.Interop
{
    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        [FieldOffset(0)]
        int _i;

        [FieldOffset(0)]
        long _j;

        [FieldOffset(0)]
        IntPtr _l;

        public JniArgumentValue(int value)
        {
            this = default;
            _i = value;
        }

        public JniArgumentValue(IntPtr value)
        {
            this = default;
            _l = value;
        }

        internal int Int32 => _i;

        internal long Int64 => _j;

        internal IntPtr Reference => _l;
    }
}

// Stand-in for Mono.Android: android.text.InputType flags.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        TextFlagNoSuggestions = 0x80000,
    }
}

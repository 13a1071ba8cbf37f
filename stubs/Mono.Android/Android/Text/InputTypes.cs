// Stand-in for Mono.Android: android.text.InputType flags.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        TextFlagNoSuggestions = 0x80000,
    }
}

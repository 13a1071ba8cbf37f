// Stand-in for Mono.Android: the stand-ins for Android-side libraries share the device's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Xamarin.Essentials")]
[assembly: InternalsVisibleTo("Plugin.DeviceInfo")]
[assembly: InternalsVisibleTo("Plugin.CurrentActivity")]

// Stand-in for Mono.Android: android.os.Bundle, a map of named values.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values;

        public Bundle()
        {
            _values = new Dictionary<string, object>();
        }

        public Bundle(Bundle b)
        {
            // A null bundle gives an empty copy here; Android throws.
            _values = b == null ? new Dictionary<string, object>() : new Dictionary<string, object>(b._values);
        }

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// Null when the key is absent or holds no string.
        /// </summary>
        public string GetString(string key)
        {
            return _values.TryGetValue(key, out var value) ? value as string : null;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var pair in _values)
            {
                parts.Add($"{pair.Key}={pair.Value}");
            }

            return "Bundle[{" + string.Join(", ", parts) + "}]";
        }
    }
}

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
            _values = b == null ? new Dictionary<string, object>() : new Dictionary<string, object>(b._values);
        }

        public bool IsEmpty => _values.Count == 0;

        public int Size()
        {
            return _values.Count;
        }

        public ICollection<string> KeySet()
        {
            return new List<string>(_values.Keys);
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Remove(string key)
        {
            _values.Remove(key);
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

        public void PutInt(string key, int value)
        {
            _values[key] = value;
        }

        public void PutBoolean(string key, bool value)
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

        public string GetString(string key, string defaultValue)
        {
            return GetString(key) ?? defaultValue;
        }

        public int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public int GetInt(string key, int defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public bool GetBoolean(string key)
        {
            return GetBoolean(key, false);
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;
        }

        internal object Get(string key)
        {
            return _values.TryGetValue(key, out var value) ? value : null;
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

// Stand-in for Mono.Android: android.content.SharedPreferences, kept as Android's XML file in the app data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.App;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }

        ISharedPreferencesEditor Edit();

        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    /// <summary>
    /// One file &lt;DataDir&gt;/shared_prefs/&lt;name&gt;.xml per name, in Android's format:
    /// &lt;map&gt; with &lt;string name="k"&gt;text&lt;/string&gt;, &lt;int name="k" value="1" /&gt;, and
    /// likewise long, float and boolean. Entries put there by hand are read when the file changes.
    /// Reading a value as the wrong type throws InvalidCastException, as Android's ClassCastException.
    /// </summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> Instances = new Dictionary<string, SharedPreferences>();

        readonly string _path;
        Dictionary<string, object> _values = new Dictionary<string, object>();
        DateTime _readTime = DateTime.MinValue;

        SharedPreferences(string path)
        {
            _path = path;
        }

        public static SharedPreferences Open(string name)
        {
            var path = Path.Combine(DeviceHost.DataDirectory, "shared_prefs", name + ".xml");
            lock (Instances)
            {
                if (!Instances.TryGetValue(path, out var prefs))
                {
                    prefs = new SharedPreferences(path);
                    Instances[path] = prefs;
                }

                return prefs;
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (this)
                {
                    return new Dictionary<string, object>(Values);
                }
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public string GetString(string key, string defValue)
        {
            return Get(key, defValue);
        }

        T Get<T>(string key, T defValue)
        {
            lock (this)
            {
                if (!Values.TryGetValue(key, out var value))
                {
                    return defValue;
                }

                return (T)value;
            }
        }

        Dictionary<string, object> Values
        {
            get
            {
                // Each access checks the file's last write time and reads the whole file again
                // when it differs; Android reads the file once per process and afterwards answers
                // from memory.
                var time = File.Exists(_path) ? File.GetLastWriteTimeUtc(_path) : DateTime.MinValue;
                if (time != _readTime)
                {
                    _values = Read(_path);
                    _readTime = time;
                }

                return _values;
            }
        }

        static Dictionary<string, object> Read(string path)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return values;
            }

            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                var key = (string)element.Attribute("name");
                if (key == null)
                {
                    continue;
                }

                var text = (string)element.Attribute("value");
                // Only these five element types are read; any other element, such as a string set,
                // is skipped here, whereas Android reads string sets too.
                switch (element.Name.LocalName)
                {
                    case "string":
                        values[key] = element.Value;
                        break;
                    case "int":
                        values[key] = int.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case "long":
                        values[key] = long.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case "float":
                        values[key] = float.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case "boolean":
                        values[key] = bool.Parse(text);
                        break;
                }
            }

            return values;
        }

        void Write(Dictionary<string, object> changes, HashSet<string> removals, bool clear)
        {
            lock (this)
            {
                var values = clear ? new Dictionary<string, object>() : new Dictionary<string, object>(Values);
                foreach (var key in removals)
                {
                    values.Remove(key);
                }

                foreach (var pair in changes)
                {
                    values[pair.Key] = pair.Value;
                }

                var text = new StringBuilder("<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n<map>\n");
                foreach (var pair in values)
                {
                    text.Append("    ").Append(ToElement(pair.Key, pair.Value).ToString(SaveOptions.DisableFormatting)).Append('\n');
                }

                text.Append("</map>\n");
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                var temp = _path + ".tmp";
                File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
                File.Move(temp, _path, true);

                _values = values;
                _readTime = File.GetLastWriteTimeUtc(_path);
            }
        }

        static XElement ToElement(string key, object value)
        {
            switch (value)
            {
                case string s:
                    return new XElement("string", new XAttribute("name", key), s);
                case int i:
                    return new XElement("int", new XAttribute("name", key), new XAttribute("value", i.ToString(CultureInfo.InvariantCulture)));
                case long l:
                    return new XElement("long", new XAttribute("name", key), new XAttribute("value", l.ToString(CultureInfo.InvariantCulture)));
                case float f:
                    return new XElement("float", new XAttribute("name", key), new XAttribute("value", f.ToString(CultureInfo.InvariantCulture)));
                default:
                    return new XElement("boolean", new XAttribute("name", key), new XAttribute("value", (bool)value ? "true" : "false"));
            }
        }

        /// <summary>
        /// Changes are kept until Commit or Apply writes them all at once; removals apply before puts.
        /// </summary>
        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _owner;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            readonly HashSet<string> _removals = new HashSet<string>();
            bool _clear;

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Putting null removes the key, as on Android.
            /// </summary>
            public ISharedPreferencesEditor PutString(string key, string value)
            {
                if (value == null)
                {
                    return Remove(key);
                }

                return Put(key, value);
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                lock (this)
                {
                    _changes.Remove(key);
                    _removals.Add(key);
                }

                return this;
            }

            public bool Commit()
            {
                lock (this)
                {
                    _owner.Write(new Dictionary<string, object>(_changes), new HashSet<string>(_removals), _clear);
                    _changes.Clear();
                    _removals.Clear();
                    _clear = false;
                }

                // Commit always returns true here, and a failed write throws from Write instead;
                // Android's Commit reports a failed write by returning false.
                return true;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                lock (this)
                {
                    _removals.Remove(key);
                    _changes[key] = value;
                }

                return this;
            }
        }
    }
}

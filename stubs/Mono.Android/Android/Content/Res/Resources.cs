// Stand-in for Mono.Android: android.content.res.Resources, the app's strings and the display's metrics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// GetString finds the name of a string id among the static int fields of the app's
    /// Resource.String class, then its text in Resources/values/strings.xml beside the program.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        static Dictionary<int, string> _strings;
        static Assembly _stringsFor;

        internal static readonly Resources ForApp = new Resources();

        Resources()
        {
        }

        /// <summary>
        /// This returns the app's own resources, so the app's string ids resolve through it.
        /// Android's Resources.getSystem() holds only system resources and throws NotFoundException
        /// for app ids.
        /// </summary>
        public static Resources System => ForApp;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string GetString(int id)
        {
            var strings = Strings;
            lock (strings)
            {
                if (strings.TryGetValue(id, out var text))
                {
                    return text;
                }
            }

            throw new NotFoundException($"String resource ID #0x{id:x}");
        }

        static Dictionary<int, string> Strings
        {
            get
            {
                var app = Android.App.DeviceHost.AppAssembly;
                if (_strings == null || app != _stringsFor)
                {
                    _strings = Load(app);
                    _stringsFor = app;
                }

                return _strings;
            }
        }

        static Dictionary<int, string> Load(Assembly app)
        {
            var texts = new Dictionary<string, string>();
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml");
            if (File.Exists(file))
            {
                foreach (var element in XDocument.Load(file).Root.Elements("string"))
                {
                    texts[(string)element.Attribute("name")] = Unescape(element.Value);
                }
            }

            var strings = new Dictionary<int, string>();
            foreach (var field in StringFields(app))
            {
                if (field.GetValue(null) is int id && texts.TryGetValue(field.Name, out var text))
                {
                    strings[id] = text;
                }
            }

            return strings;
        }

        /// <summary>
        /// The app's Resource.String fields; before the app is started, those of any loaded assembly.
        /// </summary>
        static IEnumerable<FieldInfo> StringFields(Assembly app)
        {
            var assemblies = app != null ? new[] { app } : AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
            var types = new List<Type>();
            foreach (var assembly in assemblies)
            {
                try
                {
                    types.AddRange(assembly.GetTypes());
                }
                catch (ReflectionTypeLoadException e)
                {
                    types.AddRange(e.Types.Where(t => t != null));
                }
            }

            return types
                .Where(t => t.Name == "String" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Where(f => f.FieldType == typeof(int));
        }

        static string Unescape(string text)
        {
            return text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// The stand-in phone's screen: 1080 x 2400 pixels at 420 dpi.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values, while Android reports the metrics of the display the app is
        /// actually running on.
        /// </summary>
        public int WidthPixels => 1080;

        public int HeightPixels => 2400;

        public float Density => 2.625f;
    }
}

// Stand-in for Mono.Android: android.content.Intent, what to start and the extras it carries.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle _extras;
        readonly List<string> _categories = new List<string>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// An explicit intent for the component class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            // The context is ignored, so Component takes its package from the installed app.
            // Android takes the package name from the given context.
            ComponentType = type;
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Flags = o.Flags;
            ComponentType = o.ComponentType;
            _categories.AddRange(o._categories);
            _extras = o._extras == null ? null : new Bundle(o._extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component => ComponentType == null ? null : new ComponentName(Android.App.DeviceHost.Package.Name, ComponentType.FullName);

        internal Type ComponentType { get; set; }

        /// <summary>
        /// A copy of the extras, or null when there are none.
        /// </summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Bundle.PutString(name, value);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            Bundle.PutAll(extras);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras?.GetString(name);
        }

        Bundle Bundle => _extras ?? (_extras = new Bundle());

        /// <summary>
        /// Categories are left out of this text, while Android lists them as cat=[...].
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }

            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }

            if (Flags != 0)
            {
                parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            }

            if (ComponentType != null)
            {
                parts.Add("cmp=" + ComponentType.FullName);
            }

            if (_extras != null)
            {
                parts.Add("(has extras)");
            }

            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}

#pragma warning disable 1591

namespace ObriMex.Droid {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable {
            // resource value: 0x7F020000
            public const int cardview = 2130837504;
            // resource value: 0x7F020001
            public const int icon = 2130837505;
            // resource value: 0x7F020002
            public const int normal = 2130837506;
            // resource value: 0x7F020003
            public const int notification_icon = 2130837507;

            private Drawable() {
            }
        }

        public partial class Mipmap {
            // resource value: 0x7F030000
            public const int notification_icon = 2130903040;

            private Mipmap() {
            }
        }

        public partial class Layout {
            // resource value: 0x7F040000
            public const int Tabbar = 2130968576;
            // resource value: 0x7F040001
            public const int Toolbar = 2130968577;

            private Layout() {
            }
        }

        public partial class String {
            // resource value: 0x7F050000
            public const int abc_action_menu_overflow_description = 2131034112;

            private String() {
            }
        }

        public partial class Style {
            // resource value: 0x7F060000
            public const int MyTheme = 2131099648;
            // resource value: 0x7F060001
            public const int MyTheme_Splash = 2131099649;
        }
    }
}

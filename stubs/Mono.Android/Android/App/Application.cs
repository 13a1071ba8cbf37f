// Stand-in for Mono.Android: android.app.Application, the app's process-wide context.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The running application, or a plain application context when none was started.
        /// </summary>
        public static Context Context => DeviceHost.ApplicationContext;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }
}

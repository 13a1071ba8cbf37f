// Stand-in for Mono.Android: android.app.Application, the app's process-wide context.
using System;
using System.Collections.Generic;
using Android.OS;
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

        private readonly List<IActivityLifecycleCallbacks> _lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>
        /// There is no UnregisterActivityLifecycleCallbacks here, unlike Android, so a registered
        /// callback stays for the application's whole life.
        /// </summary>
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_lifecycleCallbacks)
            {
                _lifecycleCallbacks.Add(callback);
            }
        }

        /// <summary>
        /// Activity's base lifecycle methods report here, as Android does from super.onCreate etc.
        /// </summary>
        internal void DispatchActivityLifecycle(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (_lifecycleCallbacks)
            {
                callbacks = _lifecycleCallbacks.ToArray();
            }

            foreach (var callback in callbacks)
            {
                call(callback);
            }
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }
}

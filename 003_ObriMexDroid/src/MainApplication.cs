/*
 * Android process entry point, which runs before any activity. It registers the shared services
 * and then the Android ones over them, and gives the application context to the services that need
 * it for the whole process. It also listens to its own activity lifecycle, so each time
 * MainActivity is created or resumed, that activity becomes the context for App, authentication
 * and dialogs. Because the services are singletons, setting Context on the resolved instance
 * reaches every later caller.
 */
using System;
using Android.App;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using FreshMvvm;
using ObriMex.Droid.Services;
using ObriMex.Droid.Services.DeviceLocation;
using ObriMex.Droid.Services.Push;
using ObriMex.Services;
using ObriMex.Services.DeviceLocation;
using ObriMex.Services.Notifications;
using Xamarin.Forms;

namespace ObriMex.Droid
{
    /// <summary>
    /// Registers the Android services over the shared ones and hands them their context: the
    /// application for storage and the device id, the main activity on screen for dialogs and
    /// device authentication.
    /// </summary>
    [Application]
    public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        private static bool _dependenciesRegistered;

        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Registered before anything else, so the creation of the first MainActivity is
            // caught.
            RegisterActivityLifecycleCallbacks(this);

            App.RegisterDependencies();
            // Order matters: the Android registrations replace shared ones such as
            // ISecureStorageService, which only works when they come second.
            RegisterDependencies();

            FreshIOC.Container.Resolve<ILegacyTokenService>().Context = this;
            var deviceIdService = FreshIOC.Container.Resolve<IDeviceIdService>();
            deviceIdService.Context = this;
            // Passes the Android secure setting for the device id, read once per process here in
            // OnCreate.
            deviceIdService.SetOriginalDeviceId(Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId));
        }

        /// <summary>
        /// Registers the Android services once per process, over the shared ones, so it must run
        /// after App.RegisterDependencies.
        /// </summary>
        public static void RegisterDependencies()
        {
            if (_dependenciesRegistered)
            {
                return;
            }

            _dependenciesRegistered = true;
            var container = FreshIOC.Container;
            container.Register<IDeviceIdService, DeviceIdService>().AsSingleton();
            container.Register<ILegacyTokenService, LegacyTokenService>().AsSingleton();
            // Overrides the shared SecureStorageService registration with the Android one.
            container.Register<ISecureStorageService, AndroidSecureStorageService>().AsSingleton();
            container.Register<IAuthenticationService, AuthenticationService>().AsSingleton();
            container.Register<IAppVersionService, AppVersionService>().AsSingleton();
            container.Register<IMessageDialogService, MessageDialogService>().AsSingleton();
            container.Register<IDeviceManager, DeviceManager>().AsSingleton();
            container.Register<IPushNotificationPermissionService, PushNotificationPermissionService>().AsSingleton();
            // These two go to the Xamarin.Forms DependencyService, not FreshIOC, so they must be
            // fetched through DependencyService.
            DependencyService.Register<IDeviceLocationService, DeviceLocationService>();
            DependencyService.Register<IPostNotificationPermissionService, PostNotificationPermissionService>();
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            UseActivity(activity);
        }

        public void OnActivityResumed(Activity activity)
        {
            UseActivity(activity);
        }

        /// <summary>
        /// The destroyed, paused, saved, started and stopped events need no action; the last
        /// MainActivity stays as the context.
        /// </summary>
        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        private static void UseActivity(Activity activity)
        {
            // Any other activity is ignored, so dialogs and authentication keep using the last
            // MainActivity.
            if (!(activity is MainActivity))
            {
                return;
            }

            App.ActivityContext = activity;
            FreshIOC.Container.Resolve<IAuthenticationService>().Context = activity;
            FreshIOC.Container.Resolve<IMessageDialogService>().Context = activity;
        }
    }
}

// Stand-in for Mono.Android: Xamarin.Forms' AppCompat activity, running a Forms application without drawing it.
using System;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// After LoadApplication: the first OnStart sends Application start, OnStop sends sleep and the
    /// next OnStart resume; the page on screen gets Appearing when first resumed and Disappearing when
    /// the activity is destroyed, as the page's view is attached to and detached from the window.
    /// Forms' alerts and action sheets from the application's pages become DeviceHost open items.
    /// </summary>
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        static FormsAppCompatActivity _latest;

        Application _application;
        HeadlessPlatform _platform;
        bool _started;
        bool _stopped;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            _platform?.Dispose();
            _application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            _platform = new HeadlessPlatform(application);
            _latest = this;

            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, arguments) =>
            {
                if (Shows(page))
                {
                    DeviceHost.AddItem(new FormsAlertItem(arguments));
                }
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, arguments) =>
            {
                if (Shows(page))
                {
                    DeviceHost.AddItem(new FormsActionSheetItem(arguments));
                }
            });

            if (State == ActivityState.Started || State == ActivityState.Resumed || State == ActivityState.Paused)
            {
                Start();
            }

            if (State == ActivityState.Resumed)
            {
                _platform.Show();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            Start();
        }

        /// <summary>
        /// The back key goes to the main page first (a NavigationPage pops); only when it is not
        /// handled there does the activity finish.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }

            base.OnBackPressed();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _platform?.Show();
        }


        protected override void OnStop()
        {
            base.OnStop();
            if (_application != null && _started)
            {
                _stopped = true;
                _application.SendSleep();
            }
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            _platform?.Hide();
            _platform?.Dispose();
            _platform = null;
            if (_latest == this)
            {
                _latest = null;
            }

            base.OnDestroy();
        }

        void Start()
        {
            if (_application == null)
            {
                return;
            }

            if (!_started)
            {
                _started = true;
                _application.SendStart();
            }
            else if (_stopped)
            {
                _stopped = false;
                _application.SendResume();
            }
        }

        /// <summary>
        /// A page of this activity's application, or a page in no application while this is the
        /// latest Forms activity.
        /// </summary>
        bool Shows(Page page)
        {
            Element root = page;
            while (root.Parent != null)
            {
                root = root.Parent;
            }

            return root is Application application ? application == _application : _latest == this;
        }
    }
}

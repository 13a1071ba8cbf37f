// Stand-in for Mono.Android: DeviceHost, the stand-in phone that a host program drives (settings, activities, pushes, notifications, open items).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Firebase.Iid;
using Firebase.Messaging;

namespace Android.App
{
    /// <summary>
    /// The phone. Settings the jobs depend on, the app's process (application, activity back stack,
    /// services), pushes, notifications and the items shown over the app that a person answers.
    /// Activity changes run in order on the calling thread; the app's background work (IntentService)
    /// runs on worker threads.
    /// </summary>
    public static class DeviceHost
    {
        const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        const string InstanceIdEvent = "com.google.firebase.INSTANCE_ID_EVENT";

        static readonly object PumpGate = new object();
        static readonly Queue<System.Action> Pending = new Queue<System.Action>();
        static readonly List<Activity> Stack = new List<Activity>();
        static readonly List<Activity> Dying = new List<Activity>();
        static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        static readonly List<OpenItem> Items = new List<OpenItem>();
        static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
        /// <summary>
        /// Only these five count as runtime permissions, so CheckPermission reports any other
        /// permission string as granted, whereas Android also denies other dangerous permissions,
        /// such as RecordAudio, until the user grants them.
        /// </summary>
        static readonly HashSet<string> RuntimePermissions = new HashSet<string>
        {
            Manifest.Permission.Camera,
            Manifest.Permission.AccessFineLocation,
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessBackgroundLocation,
            Manifest.Permission.PostNotifications,
        };

        [ThreadStatic]
        static bool _pumping;
        static bool _foreground;
        static int _startId;
        static int _backgroundWork;
        static Application _application;
        static Application _plainContext;
        static PackageFacts _package;

        // ---- Settings ----

        /// <summary>
        /// The app data folder: OBRIMEX_DATA_DIR, or "obrimex-data" in the system temp folder.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("OBRIMEX_DATA_DIR");
                if (string.IsNullOrWhiteSpace(dir))
                {
                    dir = Path.Combine(Path.GetTempPath(), "obrimex-data");
                }

                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// A secure PIN screen lock is set (KeyguardManager.IsKeyguardSecure).
        /// </summary>
        public static bool ScreenLockEnabled { get; set; } = true;

        /// <summary>
        /// The PIN the device-credential screen accepts.
        /// </summary>
        public static string ScreenLockPin { get; set; } = "1234";

        /// <summary>
        /// The screen is locked now (KeyguardManager.IsKeyguardLocked).
        /// </summary>
        public static bool ScreenLocked { get; set; }

        /// <summary>
        /// A fingerprint is enrolled; the sensor is always there.
        /// </summary>
        public static bool FingerprintEnrolled { get; set; } = true;

        /// <summary>
        /// Location is switched on; when off, no position is reported.
        /// </summary>
        public static bool LocationEnabled { get; set; } = true;

        public static double Latitude { get; set; } = 51.5007;

        public static double Longitude { get; set; } = -0.1246;

        // ---- The app ----

        public static Activity CurrentActivity
        {
            get
            {
                lock (Stack)
                {
                    return Stack.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// The back stack, bottom first.
        /// </summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Stack)
                {
                    return Stack.ToArray();
                }
            }
        }

        /// <summary>
        /// The app is on screen (false after Sleep, or with no activity left).
        /// </summary>
        public static bool IsInForeground => _foreground;

        /// <summary>
        /// Starts the app's process: creates the class marked [Application] (or a plain Application)
        /// and runs its OnCreate. A second call returns the running application.
        /// </summary>
        public static Application StartApplication(Assembly appAssembly)
        {
            lock (PumpGate)
            {
                if (_application != null)
                {
                    return _application;
                }

                AppAssembly = appAssembly;
                var type = AppTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
                _application = type == null ? new Application() : Create<Application>(type);
            }

            _application.OnCreate();

            if (FirebaseInstanceId.Instance.CreateToken())
            {
                var service = FindService(InstanceIdEvent) as FirebaseInstanceIdService;
                if (service != null)
                {
                    service.OnCreate();
                    service.OnTokenRefresh();
                    service.OnDestroy();
                }
            }

            return _application;
        }

        /// <summary>
        /// Taps the app's icon: starts the [Activity(MainLauncher = true)] activity with a MAIN
        /// intent, or brings the running app back to the front.
        /// </summary>
        public static Activity Launch()
        {
            if (AppAssembly == null)
            {
                throw new InvalidOperationException("StartApplication must run before Launch.");
            }

            if (CurrentActivity != null)
            {
                Resume();
                return CurrentActivity;
            }

            var type = AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher ?? false))
                ?? throw new InvalidOperationException("No activity is marked MainLauncher.");
            var intent = new Intent(Intent.ActionMain) { ComponentType = type };
            intent.AddCategory(Intent.CategoryLauncher);
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(intent, null, -1);
            return CurrentActivity;
        }

        /// <summary>
        /// The back key: closes the newest dialog-like item if one is shown, else goes to the
        /// current activity's OnBackPressed.
        /// </summary>
        public static void Back()
        {
            OpenItem item;
            lock (Items)
            {
                item = Items.LastOrDefault();
            }

            if (item != null && item.Owner == null)
            {
                item.Back();
                return;
            }

            Post(() => CurrentActivity?.OnBackPressed());
        }

        /// <summary>
        /// The home key: the app goes to the background (its activity pauses and stops).
        /// </summary>
        public static void Sleep()
        {
            Post(() => _foreground = false);
        }

        /// <summary>
        /// Back to the app: its top activity restarts and resumes.
        /// </summary>
        public static void Resume()
        {
            Post(() => _foreground = CurrentActivity != null);
        }

        /// <summary>
        /// Firebase delivers a data message: the service with
        /// [IntentFilter("com.google.firebase.MESSAGING_EVENT")] gets OnMessageReceived. Starts the
        /// app's process first if it is not running.
        /// </summary>
        public static void DeliverPush(IDictionary<string, string> data)
        {
            if (_application == null)
            {
                if (AppAssembly == null)
                {
                    throw new InvalidOperationException("StartApplication must run once before a push can be delivered.");
                }

                StartApplication(AppAssembly);
            }

            // OnMessageReceived runs on the calling thread here, on a new service instance that is
            // created, used and destroyed for this one message; on Android the Firebase service
            // calls it on a background thread.
            var service = FindService(MessagingEvent) as FirebaseMessagingService
                ?? throw new InvalidOperationException("The app has no Firebase messaging service.");
            service.OnCreate();
            service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string>(data)));
            service.OnDestroy();
        }

        /// <summary>
        /// Waits until the app's IntentServices have handled all their intents; false on timeout.
        /// </summary>
        public static bool WaitForBackgroundWork(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (Services)
            {
                while (_backgroundWork > 0)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(Services, left))
                    {
                        return _backgroundWork == 0;
                    }
                }
            }

            return true;
        }

        // ---- Notifications ----

        /// <summary>
        /// The posted notifications, oldest first.
        /// </summary>
        public static IReadOnlyList<Notification> Notifications => NotificationManager.Instance.Posted;

        /// <summary>
        /// Taps the newest notification: sends its content intent (and removes it if it auto-cancels).
        /// False when there is none or it has no content intent.
        /// </summary>
        public static bool OpenNotification()
        {
            var notification = Notifications.LastOrDefault();
            if (notification?.ContentIntent == null)
            {
                return false;
            }

            if ((notification.Flags & NotificationFlags.AutoCancel) != 0)
            {
                NotificationManager.Instance.Remove(notification);
            }

            notification.ContentIntent.Send();
            return true;
        }

        /// <summary>
        /// Taps an action button of the newest notification that has it: the action whose intent's
        /// "action" extra is the word, or whose title is the word (case-insensitive).
        /// </summary>
        public static bool NotificationAction(string word)
        {
            word = word?.Trim() ?? "";
            foreach (var notification in Notifications.Reverse())
            {
                var action = notification.Actions.FirstOrDefault(a => string.Equals(a.ActionIntent?.Intent.GetStringExtra("action"), word, StringComparison.OrdinalIgnoreCase))
                    ?? notification.Actions.FirstOrDefault(a => string.Equals(a.Title, word, StringComparison.OrdinalIgnoreCase));
                if (action?.ActionIntent != null)
                {
                    action.ActionIntent.Send();
                    return true;
                }
            }

            return false;
        }

        // ---- Open items ----

        /// <summary>
        /// What is shown over the app for a person to answer, newest last.
        /// </summary>
        public static IReadOnlyList<OpenItem> OpenItems
        {
            get
            {
                lock (Items)
                {
                    return Items.ToArray();
                }
            }
        }

        /// <summary>
        /// One thing shown that a person answers: Describe gives its text, Answer takes a line.
        /// </summary>
        public abstract class OpenItem
        {
            internal Activity Owner { get; set; }

            public abstract string Describe();

            public abstract void Answer(string line);

            internal virtual void Back()
            {
                Answer("cancel");
            }
        }

        // ---- Internals for the rest of the stand-in ----

        internal static Assembly AppAssembly { get; private set; }

        internal static Context ApplicationContext => (Context)_application ?? PlainContext;

        internal static PackageFacts Package => _package ?? (_package = PackageFacts.Read());

        static Application PlainContext
        {
            get
            {
                lock (Pending)
                {
                    return _plainContext ?? (_plainContext = new Application());
                }
            }
        }

        internal static void AddItem(OpenItem item)
        {
            lock (Items)
            {
                Items.Add(item);
            }
        }

        internal static void RemoveItem(OpenItem item)
        {
            lock (Items)
            {
                Items.Remove(item);
            }
        }

        internal static void ReportCrash(string where, Exception e)
        {
            Console.Error.WriteLine($"FATAL EXCEPTION in {where}: {e}");
        }

        internal static Permission CheckPermission(string permission)
        {
            lock (GrantedPermissions)
            {
                return !RuntimePermissions.Contains(permission) || GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        internal static void Grant(IEnumerable<string> permissions)
        {
            lock (GrantedPermissions)
            {
                GrantedPermissions.UnionWith(permissions);
            }
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // Every requested permission is granted without a prompt, where Android asks the user,
            // who may deny it; the result reaches the activity only if it has not been destroyed
            // by the time this posted change runs.
            Post(() =>
            {
                Grant(permissions);
                if (activity.State != ActivityState.Destroyed)
                {
                    activity.PerformRequestPermissionsResult(requestCode, permissions, permissions.Select(CheckPermission).ToArray());
                }
            });
        }

        internal static void BackgroundWorkStarted()
        {
            lock (Services)
            {
                _backgroundWork++;
            }
        }

        internal static void BackgroundWorkEnded()
        {
            lock (Services)
            {
                _backgroundWork--;
                Monitor.PulseAll(Services);
            }
        }

        /// <summary>
        /// Resolves the intent at once (an unknown one throws ActivityNotFoundException) and starts
        /// the activity in turn.
        /// </summary>
        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            var type = ResolveActivity(intent);
            var copy = new Intent(intent);
            Post(() => DoStart(type, copy, caller, requestCode));
        }

        internal static void FinishActivity(Activity activity)
        {
            Post(() =>
            {
                bool inStack;
                lock (Stack)
                {
                    inStack = Stack.Contains(activity);
                }

                if (inStack)
                {
                    if (activity.State == ActivityState.Resumed)
                    {
                        activity.PerformPause();
                    }

                    Retire(activity);
                }
            });
        }

        internal static ComponentName StartService(Intent intent)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                return null;
            }

            var copy = new Intent(intent);
            Post(() =>
            {
                Service service;
                bool created = false;
                lock (Services)
                {
                    if (!Services.TryGetValue(type, out service))
                    {
                        service = Create<Service>(type);
                        Services[type] = service;
                        created = true;
                    }
                }

                if (created)
                {
                    service.OnCreate();
                }

                service.OnStartCommand(copy, StartCommandFlags.None, Interlocked.Increment(ref _startId));
            });
            return intent.Component;
        }

        internal static void StopService(Service service)
        {
            Post(() =>
            {
                lock (Services)
                {
                    if (!Services.TryGetValue(service.GetType(), out var running) || running != service || !service.CanStop)
                    {
                        return;
                    }

                    Services.Remove(service.GetType());
                }

                service.OnDestroy();
            });
        }

        internal static string AndroidId
        {
            get
            {
                lock (Pending)
                {
                    var file = Path.Combine(DataDirectory, "android_id");
                    if (!File.Exists(file))
                    {
                        File.WriteAllText(file, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                    }

                    return File.ReadAllText(file).Trim();
                }
            }
        }

        /// <summary>
        /// Runs an activity or service change now, or after the one in progress on this thread.
        /// </summary>
        internal static void Post(System.Action operation)
        {
            lock (Pending)
            {
                Pending.Enqueue(operation);
            }

            Pump();
        }

        static void Pump()
        {
            if (_pumping)
            {
                return;
            }

            lock (PumpGate)
            {
                _pumping = true;
                try
                {
                    while (true)
                    {
                        System.Action operation = null;
                        lock (Pending)
                        {
                            if (Pending.Count > 0)
                            {
                                operation = Pending.Dequeue();
                            }
                        }

                        if (operation != null)
                        {
                            operation();
                            continue;
                        }

                        if (!Settle())
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    _pumping = false;
                }
            }
        }

        static Type ResolveActivity(Intent intent)
        {
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                return intent.ComponentType;
            }

            // Implicit intents resolve only in these three cases, and ACTION_VIEW needs data; any
            // other action throws ActivityNotFoundException here, while Android would search the
            // intent filters of every installed app.
            switch (intent.Action)
            {
                case KeyguardManager.ActionConfirmDeviceCredential:
                    return typeof(ConfirmDeviceCredentialActivity);
                case Android.Provider.Settings.ActionLocationSourceSettings:
                    return typeof(LocationSettingsActivity);
                case Intent.ActionView when intent.Data != null:
                    return typeof(BrowserActivity);
            }

            throw new ActivityNotFoundException($"No Activity found to handle {intent}");
        }

        static void DoStart(Type type, Intent intent, Activity caller, int requestCode)
        {
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var launchMode = attribute?.LaunchMode ?? LaunchMode.Multiple;
            var flags = intent.Flags;
            var singleTop = (flags & ActivityFlags.SingleTop) != 0 || launchMode != LaunchMode.Multiple;

            if ((flags & ActivityFlags.NewTask) != 0 && (flags & ActivityFlags.ClearTask) != 0)
            {
                foreach (var activity in Activities)
                {
                    Retire(activity);
                }
            }
            else if ((flags & ActivityFlags.ClearTop) != 0 || launchMode == LaunchMode.SingleTask || launchMode == LaunchMode.SingleInstance)
            {
                var stack = Activities.ToList();
                var index = stack.FindLastIndex(a => a.GetType() == type);
                if (index >= 0)
                {
                    for (var i = stack.Count - 1; i > index; i--)
                    {
                        Retire(stack[i]);
                    }

                    if (singleTop)
                    {
                        DeliverNewIntent(stack[index], intent);
                        return;
                    }

                    Retire(stack[index]);
                }
            }

            var top = CurrentActivity;
            if (singleTop && top != null && top.GetType() == type)
            {
                DeliverNewIntent(top, intent);
                return;
            }

            foreach (var other in Activities.Concat(Dying.ToArray()))
            {
                if (other.State == ActivityState.Resumed)
                {
                    other.PerformPause();
                }
            }

            var created = Create<Activity>(type);
            created.Intent = intent;
            if (caller != null && requestCode >= 0)
            {
                created.ResultTo = caller;
                created.RequestCode = requestCode;
            }

            lock (Stack)
            {
                Stack.Add(created);
            }

            _foreground = true;
            created.PerformCreate(null);
            if (!created.IsFinishing)
            {
                created.PerformStart();
            }

            if (!created.IsFinishing)
            {
                created.PerformResume();
            }
        }

        static void DeliverNewIntent(Activity activity, Intent intent)
        {
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
            }

            activity.PerformNewIntent(intent);
            _foreground = true;
        }

        /// <summary>
        /// Takes the activity off the back stack to be destroyed, and hands its result to the
        /// activity that started it for one.
        /// </summary>
        static void Retire(Activity activity)
        {
            activity.MarkFinishing();
            lock (Stack)
            {
                Stack.Remove(activity);
            }

            if (!Dying.Contains(activity))
            {
                Dying.Add(activity);
            }

            var caller = activity.ResultTo;
            if (caller != null && activity.RequestCode >= 0)
            {
                caller.PendingResults.Add((activity.RequestCode, activity.ResultCode, activity.ResultData));
                activity.ResultTo = null;
            }
        }

        /// <summary>
        /// Brings every activity to the state it should have: the top one resumed while the app is
        /// in front (results delivered just before it resumes), the others stopped (NoHistory ones
        /// finished), finished ones destroyed. True when anything changed.
        /// </summary>
        static bool Settle()
        {
            var changed = false;
            var stack = Activities;
            var top = stack.LastOrDefault();
            if (top == null)
            {
                _foreground = false;
            }

            foreach (var activity in stack)
            {
                if (activity == top && _foreground)
                {
                    continue;
                }

                if (activity.State == ActivityState.Resumed)
                {
                    activity.PerformPause();
                    changed = true;
                }

                if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
                {
                    activity.PerformStop();
                    changed = true;
                }

                if (activity.State == ActivityState.Stopped && !activity.IsFinishing && (activity.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory ?? false))
                {
                    Retire(activity);
                    changed = true;
                }
            }

            if (_foreground && top != null && top == CurrentActivity && !top.IsFinishing)
            {
                if (top.State == ActivityState.Stopped)
                {
                    top.PerformRestart();
                    top.PerformStart();
                    changed = true;
                }
                else if (top.State == ActivityState.Created)
                {
                    top.PerformStart();
                    changed = true;
                }

                if ((top.State == ActivityState.Started || top.State == ActivityState.Paused) && !top.IsFinishing)
                {
                    foreach (var result in top.PendingResults.ToArray())
                    {
                        top.PendingResults.Remove(result);
                        top.PerformActivityResult(result.RequestCode, result.ResultCode, result.Data);
                    }

                    top.PerformResume();
                    changed = true;
                }
            }

            foreach (var activity in Dying.ToArray())
            {
                if (activity.State == ActivityState.Resumed)
                {
                    activity.PerformPause();
                }

                if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
                {
                    activity.PerformStop();
                }

                Dying.Remove(activity);
                activity.PerformDestroy();
                changed = true;
            }

            return changed;
        }

        static Service FindService(string action)
        {
            var type = AppTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            return type == null ? null : Create<Service>(type);
        }

        /// <summary>
        /// The types of the app's assembly and of the app assemblies it references.
        /// </summary>
        static IEnumerable<Type> AppTypes()
        {
            if (AppAssembly == null)
            {
                yield break;
            }

            var assemblies = new List<Assembly> { AppAssembly };
            foreach (var name in AppAssembly.GetReferencedAssemblies())
            {
                if (name.Name.StartsWith("System", StringComparison.Ordinal) || name.Name.StartsWith("Microsoft", StringComparison.Ordinal)
                    || name.Name == "netstandard" || name.Name == "mscorlib")
                {
                    continue;
                }

                try
                {
                    assemblies.Add(Assembly.Load(name));
                }
                catch
                {
                }
            }

            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types)
                {
                    yield return type;
                }
            }
        }

        static T Create<T>(Type type)
        {
            var handleConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            if (type.GetConstructor(Type.EmptyTypes) == null && handleConstructor != null)
            {
                return (T)handleConstructor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
            }

            return (T)Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// The package name and version from AndroidManifest.xml beside the program.
        /// </summary>
        internal sealed class PackageFacts
        {
            public string Name = "com.lorvilin.obrimex";
            public string VersionName = "1.0";
            public int VersionCode = 1;

            public static PackageFacts Read()
            {
                var facts = new PackageFacts();
                var file = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                if (!File.Exists(file))
                {
                    return facts;
                }

                XNamespace android = "http://schemas.android.com/apk/res/android";
                var root = XDocument.Load(file).Root;
                facts.Name = (string)root.Attribute("package") ?? facts.Name;
                facts.VersionName = (string)root.Attribute(android + "versionName") ?? facts.VersionName;
                if (int.TryParse((string)root.Attribute(android + "versionCode"), out var code))
                {
                    facts.VersionCode = code;
                }

                return facts;
            }
        }
    }
}

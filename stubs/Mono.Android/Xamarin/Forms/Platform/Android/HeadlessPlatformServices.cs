// Stand-in for Mono.Android: the headless Xamarin.Forms platform services (no UI thread, nothing drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AIntent = Android.Content.Intent;
using AUri = Android.Net.Uri;
using DeviceHost = Android.App.DeviceHost;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();
        static readonly HashSet<Timer> Timers = new HashSet<Timer>();

        /// <summary>
        /// Always false in this stub, so Forms never marshals calls, whereas Xamarin.Forms on
        /// Android reports true whenever the caller is off the main looper thread.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Fixed at Light here, whereas Xamarin.Forms on Android reads the night mode from the
        /// current configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// There is no separate UI thread: the action runs at once.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public Ticker CreateTicker()
        {
            return new HeadlessTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        /// <summary>
        /// Android's sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            // Every name gives Color.Default here, whereas Xamarin.Forms on Android looks the name
            // up among Android's system colours.
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Http.GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new HeadlessIsolatedStorage(Path.Combine(DeviceHost.DataDirectory, "isolated"));
        }

        /// <summary>
        /// Opens the address in the phone's browser (an open item until answered).
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new AIntent(AIntent.ActionView, AUri.Parse(uri.ToString()));
            intent.AddFlags(global::Android.Content.ActivityFlags.NewTask);
            DeviceHost.StartActivity(intent, DeviceHost.CurrentActivity, -1);
        }

        /// <summary>
        /// Calls back on a worker thread after each interval while the callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Each tick runs the callback on a thread-pool thread, whereas Xamarin.Forms on
            // Android posts it to the main looper.
            timer = new Timer(_ =>
            {
                bool again;
                try
                {
                    again = callback();
                }
                catch (Exception e)
                {
                    DeviceHost.ReportCrash("Device.StartTimer", e);
                    again = false;
                }

                lock (Timers)
                {
                    if (again && Timers.Contains(timer))
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        Timers.Remove(timer);
                        timer.Dispose();
                    }
                }
            });

            lock (Timers)
            {
                Timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        public void QuitApplication()
        {
            foreach (var activity in DeviceHost.Activities)
            {
                activity.Finish();
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Always zero by zero here because nothing is measured, whereas Xamarin.Forms on
            // Android measures the view's native renderer.
            return new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>
    /// Animations finish at once (as with animations turned off in the phone's settings); the timer
    /// still ticks for anything that asks for frames.
    /// </summary>
    internal sealed class HeadlessTicker : Ticker
    {
        Timer _timer;

        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            lock (this)
            {
                // Frames come every 16 ms on a thread-pool thread, whereas the Android ticker in
                // Xamarin.Forms drives them from a ValueAnimator on the main thread.
                _timer = _timer ?? new Timer(_ => SendSignals(16), null, 16, 16);
            }
        }

        protected override void DisableTimer()
        {
            lock (this)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>
    /// The phone's screen for Forms: 1080 x 2400 pixels at a scale of 2.625.
    /// </summary>
    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics _metrics = global::Android.Content.Res.Resources.System.DisplayMetrics;

        public HeadlessDeviceInfo()
        {
            // Set once to portrait and never changed, whereas Xamarin.Forms on Android updates the
            // orientation on configuration changes.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

        public override double ScalingFactor => _metrics.Density;
    }

    internal sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Empty in this stub, so device styles such as TitleStyle are missing, whereas
            // Xamarin.Forms on Android fills them from the platform's text appearances.
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Keeps Application.Properties in &lt;DataDir&gt;/PropertyStore.forms (DataContract XML), so they
    /// survive a restart.
    /// </summary>
    internal sealed class PropertiesDeserializer : IDeserializer
    {
        static readonly object Gate = new object();

        static readonly Type[] KnownTypes =
        {
            typeof(string), typeof(bool), typeof(int), typeof(long), typeof(double), typeof(float), typeof(decimal),
            typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid), typeof(Uri),
        };

        static string FilePath => Path.Combine(DeviceHost.DataDirectory, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (Gate)
            {
                IDictionary<string, object> properties = null;
                if (File.Exists(FilePath))
                {
                    try
                    {
                        using (var stream = File.OpenRead(FilePath))
                        {
                            properties = (IDictionary<string, object>)Serializer().ReadObject(stream);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Could not read Application.Properties: " + e.Message);
                    }
                }

                return Task.FromResult(properties ?? new Dictionary<string, object>());
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (Gate)
            {
                var temp = FilePath + ".tmp";
                using (var stream = File.Create(temp))
                {
                    Serializer().WriteObject(stream, new Dictionary<string, object>(properties));
                }

                File.Move(temp, FilePath, true);
                return Task.CompletedTask;
            }
        }

        static DataContractSerializer Serializer()
        {
            return new DataContractSerializer(typeof(Dictionary<string, object>), KnownTypes);
        }
    }

    internal sealed class HeadlessIsolatedStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public HeadlessIsolatedStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        string Full(string path)
        {
            return Path.Combine(_root, path.TrimStart('/', '\\'));
        }
    }
}

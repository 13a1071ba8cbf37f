// The AndroidHost stand-in: a console program that plays the phone. It starts the app as Android
// would (MainApplication, then the launcher activity), prints the screen as text and takes one
// touch per input line. Start: dotnet run --project stubs/AndroidHost -- <data folder>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode;

namespace AndroidHost
{
    public static class Program
    {
        private const string Help =
            "Touches: tap [row] <button|link>, type [row] <entry> <text>, back, scan <text>, push key=value ...,\n" +
            "notification open|accept|deny, answer <text> (or just the text while something is open), sleep, resume,\n" +
            "lock on [pin] | lock off, screen locked|unlocked, fingerprint on|off, location on [lat lon] | location off, quit";

        private static readonly object Console_ = new object();
        private static string _lastAttention = "";
        private static volatile bool _busy;

        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                Environment.SetEnvironmentVariable("OBRIMEX_DATA_DIR", args[0]);
            }

            DeviceHost.StartApplication(typeof(ObriMex.Droid.MainActivity).Assembly);
            DeviceHost.Launch();
            Settle();
            Print();
            new Thread(WatchAttention) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                {
                    break;
                }

                if (line.Length == 0)
                {
                    continue;
                }

                _busy = true;
                try
                {
                    Run(line);
                }
                catch (Exception ex)
                {
                    Write("error: " + ex.Message);
                }

                Settle();
                Print();
                _busy = false;
            }

            Environment.Exit(0);
        }

        private static void Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "help":
                    Write(Help);
                    return;
                case "tap":
                    Target(rest, Screen.Tappable, out _).ForEach(Screen.Tap);
                    return;
                case "type":
                    var entry = Target(rest, e => e is Entry, out var text).Cast<Entry>().First();
                    entry.Text = text;
                    return;
                case "back":
                    DeviceHost.Back();
                    return;
                case "scan":
                    Scan(rest);
                    return;
                case "push":
                    DeviceHost.DeliverPush(Pairs(rest));
                    return;
                case "notification" when words.Length == 2:
                    if (!(words[1] == "open" ? DeviceHost.OpenNotification() : DeviceHost.NotificationAction(words[1])))
                    {
                        Write("no such notification");
                    }
                    return;
                case "sleep":
                    DeviceHost.Sleep();
                    return;
                case "resume":
                    DeviceHost.Resume();
                    return;
                case "lock":
                    DeviceHost.ScreenLockEnabled = words.ElementAtOrDefault(1) == "on";
                    if (words.Length > 2)
                    {
                        DeviceHost.ScreenLockPin = words[2];
                    }
                    return;
                case "screen":
                    DeviceHost.ScreenLocked = words.ElementAtOrDefault(1) == "locked";
                    return;
                case "fingerprint":
                    DeviceHost.FingerprintEnrolled = words.ElementAtOrDefault(1) == "on";
                    return;
                case "location":
                    DeviceHost.LocationEnabled = words.ElementAtOrDefault(1) == "on";
                    if (words.Length > 3)
                    {
                        DeviceHost.Latitude = double.Parse(words[2], CultureInfo.InvariantCulture);
                        DeviceHost.Longitude = double.Parse(words[3], CultureInfo.InvariantCulture);
                    }
                    return;
                case "answer":
                    line = rest;
                    break;
            }

            if (!Screen.Answer(line))
            {
                Write("unknown touch; type help");
            }
        }

        /// <summary>
        /// "[row] name [text]": the first matching element whose name is the longest prefix of
        /// the words; what follows is the text to type.
        /// </summary>
        private static List<Element> Target(string words, Func<Element, bool> kind, out string text)
        {
            var row = 0;
            var match = Regex.Match(words, @"^(\d+)\s+(.*)$");
            if (match.Success)
            {
                row = int.Parse(match.Groups[1].Value);
                words = match.Groups[2].Value;
            }

            var candidates = Screen.Elements(row).Where(kind).ToList();
            foreach (var element in candidates.OrderByDescending(e => Screen.Name(e)?.Length ?? 0))
            {
                var name = Screen.Name(element);
                if (!string.IsNullOrEmpty(name) && (words.Equals(name, StringComparison.OrdinalIgnoreCase) || words.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase)))
                {
                    text = words.Substring(name.Length).Trim();
                    return new List<Element> { element };
                }

                var id = (element as VisualElement)?.AutomationId;
                if (!string.IsNullOrEmpty(id) && (words.Equals(id, StringComparison.OrdinalIgnoreCase) || words.StartsWith(id + " ", StringComparison.OrdinalIgnoreCase)))
                {
                    text = words.Substring(id.Length).Trim();
                    return new List<Element> { element };
                }
            }

            throw new InvalidOperationException($"nothing named '{words}' on the screen");
        }

        /// <summary>
        /// The camera sees a QR code of the text: it is rendered with ZXing.Net and handed to the
        /// scanner view as grey frames, one per mask pattern, until the view reads it.
        /// </summary>
        private static void Scan(string text)
        {
            var scanner = Screen.Elements().OfType<ZXingScannerView>().FirstOrDefault()
                          ?? throw new InvalidOperationException("the camera is not open");
            var read = false;
            ScanResultDelegate seen = result => read = true;
            scanner.OnScanResult += seen;
            try
            {
                for (var mask = 0; mask < 8 && !read; mask++)
                {
                    var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 400, 400, new Dictionary<EncodeHintType, object>
                    {
                        { EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.M },
                        { EncodeHintType.QR_MASK_PATTERN, mask }
                    });
                    var frame = new byte[matrix.Width * matrix.Height];
                    for (var y = 0; y < matrix.Height; y++)
                    {
                        for (var x = 0; x < matrix.Width; x++)
                        {
                            frame[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
                        }
                    }

                    scanner.ProcessFrame(frame, matrix.Width, matrix.Height);
                }
            }
            finally
            {
                scanner.OnScanResult -= seen;
            }
        }

        /// <summary>
        /// key=value pairs; a value with spaces is written in double quotes.
        /// </summary>
        private static Dictionary<string, string> Pairs(string text)
        {
            return Regex.Matches(text, "(\\w+)=(\"[^\"]*\"|\\S*)")
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));
        }

        /// <summary>
        /// Waits for background work, then until the screen stops changing (the countdown aside),
        /// for at most ten seconds.
        /// </summary>
        private static void Settle()
        {
            DeviceHost.WaitForBackgroundWork(TimeSpan.FromSeconds(10));
            var last = Stable();
            var quietSince = DateTime.UtcNow;
            var end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end && DateTime.UtcNow - quietSince < TimeSpan.FromMilliseconds(600))
            {
                Thread.Sleep(100);
                var now = Stable();
                if (now != last)
                {
                    last = now;
                    quietSince = DateTime.UtcNow;
                }
            }
        }

        private static string Stable()
        {
            try
            {
                return Regex.Replace(Screen.Render(), @"\b\d+s\b", "");
            }
            catch (Exception)
            {
                return Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Prints the screen again whenever something above the app appears or goes between
        /// touches: a dialog, notification, loading text or page change.
        /// </summary>
        private static void WatchAttention()
        {
            while (true)
            {
                Thread.Sleep(250);
                string attention;
                try
                {
                    attention = Attention();
                }
                catch (Exception)
                {
                    continue;
                }

                if (!_busy && attention != _lastAttention)
                {
                    Thread.Sleep(300);
                    Print();
                }
            }
        }

        private static string Attention()
        {
            return string.Join("|", Screen.OpenItemText(), string.Join(",", DeviceHost.Notifications.Select(n => n.Describe())),
                Acr.UserDialogs.UserDialogs.LoadingText, DeviceHost.CurrentActivity?.GetType().Name, Screen.CurrentPage?.GetType().Name,
                Screen.Elements().OfType<ObriMex.Pages.Common.MessageOverlay>().Any(), Screen.Elements().OfType<Label>().LastOrDefault()?.Text);
        }

        private static void Print()
        {
            lock (Console_)
            {
                try
                {
                    _lastAttention = Attention();
                    Console.WriteLine(Screen.Render());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("(screen changing: " + ex.Message + ")");
                }

                Console.Out.Flush();
            }
        }

        private static void Write(string text)
        {
            lock (Console_)
            {
                Console.WriteLine(text);
            }
        }
    }
}

/*
 * Drives the AndroidHost program as a child process for end-to-end tests. Its standard output and
 * error are gathered into one locked buffer. Send records how far that buffer reached before it
 * writes a line to the host's input, and the wait methods poll only the text after that point.
 * Jobs builds on a session to add a token from QR text, and Eventually polls any condition. The
 * assembly attribute turns off parallel test runs, so only one test at a time drives a host or the
 * app's static state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObriMex.Tests
{
    /// <summary>
    /// Runs the AndroidHost start as its own process on a data folder, feeds it touches and reads
    /// the screens it prints.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        /// <summary>
        /// The child is started in the constructor and stays alive until Dispose tells it to quit.
        /// </summary>
        private readonly Process _process;
        /// <summary>
        /// Filled by two event-handler threads and read by the test thread, so every access takes a
        /// lock on this builder.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();
        /// <summary>
        /// Index into _output where Since begins; only Send moves it, so it grows as touches are
        /// sent.
        /// </summary>
        private int _mark;

        public string DataDirectory { get; }

        public HostSession(string dataDirectory = null, params (string Name, string Value)[] environment)
        {
            // Passing the folder of an earlier session starts the host again on the data that
            // session left behind.
            DataDirectory = dataDirectory ?? NewDataDirectory();
            // Runs AndroidHost.dll from beside the test assembly with the data folder as its only
            // argument; both paths are quoted so a space in them does not split the argument.
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll")}\" \"{DataDirectory}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // These pairs add to or override the inherited variables for the child only, not for
            // the test process.
            foreach (var (name, value) in environment)
            {
                start.Environment[name] = value;
            }

            _process = Process.Start(start);
            // Both streams land in the same buffer, so a waited-for text may come from standard
            // error; at the end of a stream e.Data is null, which appends an empty line.
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            // The handlers are attached before reading begins, so no early line of the host is
            // lost.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public static string NewDataDirectory()
        {
            // The "N" format gives 32 hex digits without dashes, so each call makes a new folder;
            // nothing here deletes it.
            var path = Path.Combine(Path.GetTempPath(), "obrimex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so a server the
            // test starts can bind that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Sends one touch; later waits only see what is printed after it.
        /// </summary>
        public void Send(string line)
        {
            lock (_output)
            {
                // The mark is taken before the line is written, so nothing the host prints in
                // answer can fall before it; late output still arriving from an earlier touch does
                // count as new.
                _mark = _output.Length;
            }

            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits until the output since the last touch holds the text, and returns that output.
        /// </summary>
        public string WaitFor(string text, int seconds = 30)
        {
            // Polls every 100 ms, so the default 30 seconds gives about 300 checks; the whole text
            // since the mark is returned, not just the match.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                var since = Since();
                if (since.Contains(text))
                {
                    return since;
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException($"'{text}' did not appear; output since the last touch:\n{Since()}");
        }

        public string Since()
        {
            lock (_output)
            {
                // For example, with 500 characters buffered and the mark at 420, this returns the
                // last 80.
                return _output.ToString(_mark, _output.Length - _mark);
            }
        }

        public string All()
        {
            lock (_output)
            {
                return _output.ToString();
            }
        }

        /// <summary>
        /// Starts the app and dismisses the first start's location notice.
        /// </summary>
        public HostSession Started()
        {
            WaitFor("=== Authenticator ===");
            // Because WaitFor only sees text printed after the last Send, the title has to be
            // printed again after OK before this returns.
            if (WaitForEither("> Alert", "[Menu]").Contains("> Alert"))
            {
                Send("OK");
                WaitFor("=== Authenticator ===");
            }

            return this;
        }

        public string WaitForEither(string first, string second, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                var since = Since();
                if (since.Contains(first) || since.Contains(second))
                {
                    // After the first match it waits another 700 ms and reads again, so the rest
                    // of a screen printed just after the match is included in what is returned.
                    Thread.Sleep(700);
                    return Since();
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException($"neither '{first}' nor '{second}' appeared:\n{Since()}");
        }

        public void Dispose()
        {
            try
            {
                // Asks the host to stop through its own input; after 5 seconds the whole process
                // tree is killed. Any error, such as input already closed because the host exited,
                // is swallowed, and the data folder is left in place.
                _process.StandardInput.WriteLine("quit");
                if (!_process.WaitForExit(5000))
                {
                    _process.Kill(true);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

namespace ObriMex.Tests
{
    public static class Jobs
    {
        /// <summary>
        /// Starts the app and adds a token by scanning the QR text, as a user would.
        /// </summary>
        public static HostSession ScanToken(string qr, HostSession host = null)
        {
            // With no session given a new one is started; passing one goes on from whatever screen
            // it shows.
            host = host ?? new HostSession().Started();
            // The two taps are sent back to back without waiting, and the next wait only sees
            // output printed after "tap Add Token".
            host.Send("tap Menu");
            host.Send("tap Add Token");
            host.WaitFor("[Scan QR Code]");
            host.Send("tap Scan QR Code");
            host.WaitFor("(camera: scanning)");
            host.Send("scan " + qr);
            // Returns right after the scan line is sent, so the caller must wait for the outcome
            // itself.
            return host;
        }

        public static void Eventually(Func<bool> condition, string what, int seconds = 20)
        {
            // The condition is checked before the clock, so it always runs at least once and a
            // true result returns at once without sleeping.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException(what);
                }

                Thread.Sleep(100);
            }
        }
    }
}

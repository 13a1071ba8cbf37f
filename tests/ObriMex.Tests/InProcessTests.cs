/*
 * Tests that load the app's own assemblies into the test process rather than going through
 * AndroidHost. One follows the start from MainActivity to the tokens page; the other checks the
 * local log store and the two log handlers. A single data folder is made for the class and set as
 * OBRIMEX_DATA_DIR before each test, so both tests share that folder and the process-wide static
 * app state, and the log files are then read from it.
 */
using System;
using System.IO;
using System.Threading;
using Android.App;
using ObriMex.Controls;
using ObriMex.Core;
using ObriMex.Database;
using ObriMex.Droid;
using ObriMex.Pages;
using Xunit;

namespace ObriMex.Tests
{
    /// <summary>
    /// Runs the app's own code in this process, on one data folder for the class.
    /// </summary>
    public class InProcessTests
    {
        /// <summary>
        /// Static, so every instance and both tests use one folder, created when the class is first
        /// used.
        /// </summary>
        private static readonly string DataDirectory = HostSession.NewDataDirectory();

        public InProcessTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test.
            Environment.SetEnvironmentVariable("OBRIMEX_DATA_DIR", DataDirectory);
        }

        [Fact]
        public void MainActivityStartsTheAppOnTheTokensPage()
        {
            // Off the test framework's synchronization context, as on the phone's own threads.
            System.Threading.Tasks.Task.Run(() =>
            {
                DeviceHost.StartApplication(typeof(MainActivity).Assembly);
                // Wait blocks the test until both the start and the launch have returned.
                DeviceHost.Launch();
            }).Wait();

            // The tokens page's start waits on the first start's location notice.
            Jobs.Eventually(() => Acr.UserDialogs.UserDialogs.Open != null, "location notice");
            // The page checks below run only after the notice has been answered.
            Acr.UserDialogs.UserDialogs.Open.Answer("OK");
            Assert.IsType<MainActivity>(DeviceHost.CurrentActivity);
            // Assert.IsType passes only for that exact type and returns the cast object, so
            // RootPage can be read from it.
            var navigation = Assert.IsType<SeNavigationPage>(Xamarin.Forms.Application.Current.MainPage);
            Assert.IsType<TokensPage>(navigation.RootPage);
        }

        [Fact]
        public void LogsAreKeptNewestFirstPrunedAfterThirtyDaysAndHandedOnByLevel()
        {
            // An entry dated 31 days back is written straight into the store, past the 30-day
            // limit, so the logs read later must not contain it; Wait makes sure it is stored
            // before any logging starts.
            new SqliteRepositoryFactory().Create<LogDataModel>().InsertData(new LogDataModel { Id = Guid.NewGuid(), Time = DateTime.UtcNow.AddDays(-31), LogText = "stale-entry" }).Wait();
            Log.AddHandler(new AppCenterErrorLogHandler());
            Log.AddHandler(new CrossSimpleErrorLogHandler());
            Log.Debug("debug-entry");
            Log.Info("first-entry");
            // The 200 ms gap gives the two entries different times, so their newest-first order
            // can be checked.
            Thread.Sleep(200);
            Log.Error("second-entry");
            // Gives the handlers time to write their files before those files are read.
            Thread.Sleep(1000);

            var logs = Log.GetLocalLogs().Result;
            // Newest first means the later error must come earlier in the text than the earlier
            // info entry.
            Assert.True(logs.IndexOf("second-entry") < logs.IndexOf("first-entry"));
            Assert.DoesNotContain("stale-entry", logs);

            var analytics = File.ReadAllText(Path.Combine(DataDirectory, "appcenter.log"));
            var deviceLog = File.ReadAllText(Path.Combine(DataDirectory, "simplelogger.log"));
            // Taken together these expect the error only in appcenter.log, the info entry only in
            // simplelogger.log, and the debug entry not in the device log.
            Assert.Contains("second-entry", analytics);
            Assert.DoesNotContain("first-entry", analytics);
            Assert.Contains("first-entry", deviceLog);
            Assert.DoesNotContain("second-entry", deviceLog);
            Assert.DoesNotContain("debug-entry", deviceLog);
        }
    }
}

/*
 * Checks how the app stores tokens across restarts. Tokens left in an older preferences file are
 * moved into the app's store on start. Secrets are kept encrypted, and a value held only in an
 * older secure storage plugin is still read. Each test prepares files in a data directory, starts
 * a HostSession on it, and inspects both the screen and the files left behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ObriMex.Tests
{
    public class StoreTests
    {
        private const string Secret = "JBFHX9CSUMMI2IFV";

        [Fact]
        public void OldAppTokensMoveOnceAndAnUnreadableEntryIsSkippedUntilItCanBeRead()
        {
            var dataDirectory = HostSession.NewDataDirectory();
            // The old preferences file is written before the first start. Entry 0's seed is split
            // over Seed0 and Seed20, whose values joined are Secret. Entries 1 and 2 carry the
            // period soon, which the test expects to make them unreadable.
            var prefs = Path.Combine(dataDirectory, "shared_prefs", "com.lorvilin.softtoken_preferences.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(prefs));
            File.WriteAllText(prefs, "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n<map>\n" +
                "    <string name=\"Desc0\">Old Work</string>\n    <string name=\"Seed0\">JBSWY3DP</string>\n    <string name=\"Seed20\">EHPK3PXP</string>\n    <int name=\"Period0\" value=\"30\" />\n" +
                "    <string name=\"Desc1\">Retry One</string>\n    <string name=\"Seed1\">MFRGGZDFMZTWQ2LK</string>\n    <string name=\"Period1\">soon</string>\n" +
                "    <string name=\"Desc2\">Retry Two</string>\n    <string name=\"Seed2\">ONSWG4TFOQQGC3TE</string>\n    <string name=\"Period2\">soon</string>\n" +
                "    <string name=\"Desc3\">Old Home</string>\n    <string name=\"Seed3\">GEZDGNBVGY3TQOJQ</string>\n</map>\n");

            using (var host = new HostSession(dataDirectory).Started())
            {
                // Entries 0 and 3 become rows 1 and 2, and the unreadable entries are not listed.
                var screen = host.WaitFor("2. Old Home");
                var code = Regex.Match(screen, @"1\. Old Work  Old Work  (\d{6})").Groups[1].Value;
                Assert.Contains(code, new[] { StartTests.Totp(Secret, StartTests.Step()), StartTests.Totp(Secret, StartTests.Step() - 1) });
                Assert.DoesNotContain("Retry", screen);
            }

            // Moved entries are removed from the file, while a skipped one stays for a later
            // start.
            var left = File.ReadAllText(prefs);
            Assert.DoesNotContain("Seed0", left);
            Assert.DoesNotContain("Seed3", left);
            Assert.Contains("Seed1", left);

            // The entries become readable one start at a time, and each moves then.
            File.WriteAllText(prefs, left.Replace("\"Period1\">soon", "\"Period1\">30"));
            using (var host = new HostSession(dataDirectory))
            {
                // Only row 3 is added. Entry 2 is still unreadable, and the entries moved earlier
                // are not added a second time.
                var screen = host.WaitFor("3. Retry One");
                Assert.DoesNotContain("4. ", screen);
            }

            File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("\"Period2\">soon", "\"Period2\">30"));
            using (var host = new HostSession(dataDirectory))
            {
                // Once its period reads 30, the last entry moves in as row 4.
                host.WaitFor("4. Retry Two");
            }
        }

        [Fact]
        public void SecretsAreStoredEncryptedAndAnOldPluginValueIsCopiedAcross()
        {
            string dataDirectory;
            using (var host = new HostSession().Started())
            {
                dataDirectory = host.DataDirectory;
                host.Send("tap Menu");
                host.Send("tap Add Token");
                host.Send("type UserIdEntry ann");
                host.Send("type TokenKeyEntry " + Secret);
                host.Send("tap AddManualTokenButton");
                host.WaitFor("1. ann");
            }

            // No file anywhere under the data directory may hold the secret in clear text.
            foreach (var file in Directory.GetFiles(dataDirectory, "*", SearchOption.AllDirectories))
            {
                Assert.DoesNotContain(Secret, File.ReadAllText(file));
            }

            // The secret is then only in the old plugin's store, as an earlier version kept it.
            var tokenFile = Directory.GetFiles(Path.Combine(dataDirectory, "secure")).Single(f => Guid.TryParse(Path.GetFileName(f), out _));
            // The token's file in secure is named by a Guid, and that name serves as the storage
            // key.
            var key = Path.GetFileName(tokenFile);
            var previous = Environment.GetEnvironmentVariable("OBRIMEX_DATA_DIR");
            // The variable is changed only for the write and is restored in finally, even on
            // failure, so the process environment is left as it was.
            Environment.SetEnvironmentVariable("OBRIMEX_DATA_DIR", dataDirectory);
            try
            {
                Plugin.SecureStorage.CrossSecureStorage.Current.SetValue(key, ObriMex.Helpers.StringCipherHelper.Encrypt(Secret, ObriMex.App.Password));
                // Deleting the app's own file leaves the plugin value as the only copy of the
                // secret.
                File.Delete(tokenFile);
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBRIMEX_DATA_DIR", previous);
            }

            using (var host = new HostSession(dataDirectory))
            {
                var code = Regex.Match(host.WaitFor("1. ann"), @"1\. ann  ann  (\d{6})").Groups[1].Value;
                Assert.Contains(code, new[] { StartTests.Totp(Secret, StartTests.Step()), StartTests.Totp(Secret, StartTests.Step() - 1) });
            }

            // The token file exists again after the start, so the plugin value was copied into the
            // app's store.
            Assert.True(File.Exists(tokenFile));
        }
    }
}

/*
 * Exercises the token list. Tokens are added by hand under the length rules, codes are copied and
 * display names edited. Tokens are deleted with and without confirmation, locked and unlocked, and
 * the actions offered for each kind are checked, along with the menu toggle. AddManualToken is the
 * shared setup through the Add Token form. QR tokens use Jobs.ScanToken with otpauth addresses
 * whose flags value the tests vary.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SecEnrolServer;
using Xunit;

namespace ObriMex.Tests
{
    public class TokenManagementTests
    {
        private const string Secret = "JBFHX9CSUMMI2IFV";

        /// <summary>
        /// A new host is started unless one is passed. The caller owns the returned host and
        /// disposes it. Nothing is awaited here, so callers wait for the row themselves.
        /// </summary>
        private static HostSession AddManualToken(string user, string secret, HostSession host = null)
        {
            host = host ?? new HostSession().Started();
            host.Send("tap Menu");
            host.Send("tap Add Token");
            host.Send("type UserIdEntry " + user);
            host.Send("type TokenKeyEntry " + secret);
            host.Send("tap AddManualTokenButton");
            return host;
        }

        [Fact]
        public void AddTokenLengthRules()
        {
            using (var host = new HostSession().Started())
            {
                host.Send("tap Menu");
                host.Send("tap Add Token");
                // With both fields empty, the form is refused before any length check.
                host.Send("tap AddManualTokenButton");
                host.WaitFor("The User ID and Token fields are required");
                host.Send("tap OK");

                host.Send("type UserIdEntry zoe");
                // Spaces, hyphens and the accented letter are dropped as they are typed, leaving
                // abcd12, which is too short.
                host.Send("type TokenKeyEntry ab cd-é12");
                host.WaitFor("TokenKeyEntry: \"abcd12\"");
                host.Send("tap AddManualTokenButton");
                host.WaitFor("minimum allowed length");
                host.Send("tap OK");

                // 14 characters exceed the maximum. 13 are accepted after a confirmation that
                // shows a six-digit code.
                host.Send("type TokenKeyEntry ABCDEFGHIJKLMN");
                host.Send("tap AddManualTokenButton");
                host.WaitFor("maximum allowed length");
                host.Send("tap OK");

                host.Send("type TokenKeyEntry ABCDEFGHIJKLM");
                host.Send("tap AddManualTokenButton");
                Assert.Matches(@"Do you want to continue\?\n\d{6}\n", host.WaitFor("Do you want to continue?"));
                host.Send("tap OK");
                host.WaitFor("1. zoe  zoe  ");
                // The refused 14-character key must not appear in the output that Since returns.
                Assert.DoesNotContain("ABCDEFGHIJKLMN", host.Since());
            }
        }

        [Fact]
        public void CopyPutsTheRowsCodeOnTheClipboard()
        {
            using (var host = AddManualToken("amy", Secret))
            {
                var code = Regex.Match(host.WaitFor("1. amy"), @"1\. amy  amy  (\d{6})").Groups[1].Value;
                host.Send("tap 1 Copy");
                var copied = Regex.Match(host.WaitFor("Clipboard: "), @"Clipboard: (\d{6})").Groups[1].Value;
                // If the window changes between reading the row and tapping Copy, the copied code
                // is the new one, so the current Totp is also accepted.
                Assert.Contains(copied, new[] { code, StartTests.Totp(Secret, StartTests.Step()) });
            }
        }

        [Fact]
        public void EditKeepsASavedNameAndCancelOrBackRestoresIt()
        {
            string dataDirectory;
            using (var host = AddManualToken("ben", Secret))
            {
                dataDirectory = host.DataDirectory;
                host.WaitFor("1. ben");
                host.Send("tap 1 Actions");
                host.Send("View Details");
                host.WaitFor("DisplayNameEntry");
                host.Send("type 1 DisplayNameEntry Work");
                host.Send("tap Save");
                // The saved name replaces the label, while the user id stays in the second field.
                host.WaitFor("1. Work  ben");

                host.Send("tap 1 Actions");
                host.Send("View Details");
                host.Send("type 1 DisplayNameEntry Other");
                // Both Cancel and back discard the typed name, and after back no Save button is
                // shown.
                host.Send("tap CancelEditButton");
                host.WaitFor("1. Work  ben");

                host.Send("tap 1 Actions");
                host.Send("View Details");
                host.Send("type 1 DisplayNameEntry Other");
                host.Send("back");
                host.WaitFor("1. Work  ben");
                Assert.DoesNotContain("[Save]", host.Since());
            }

            // The saved name survives a restart on the same data directory.
            using (var host = new HostSession(dataDirectory))
            {
                host.WaitFor("1. Work  ben");
            }
        }

        [Fact]
        public void DeleteAsksAndRemovesTheTokenForGoodAndLastRestoresTheDefaultTheme()
        {
            string dataDirectory;
            string[] secureFiles;
            using (var server = new EnrolServer(HostSession.FreePort()))
            {
                // Branding makes the list show the organisation's image, and deleting the last
                // token must bring back the default logo.
                server.Branding["app_strings_v9.txt"] = System.Text.Encoding.UTF8.GetBytes("Color.PrimaryColor=#AA0000");
                server.Branding["logo.png"] = new byte[] { 1, 2, 3 };
                using (var host = Jobs.ScanToken(server.CreateUser("cat", "AP")))
                {
                    dataDirectory = host.DataDirectory;
                    host.WaitFor("(image from the organisation's branding)");
                    host.Send("tap 1 Actions");
                    host.Send("Delete Code");
                    host.WaitFor("[No]");
                    host.Send("tap No");
                    host.WaitFor("1. Acme cat");

                    // The file list is taken while the token still exists. After the restart,
                    // exactly one of those files must be gone.
                    secureFiles = System.IO.Directory.GetFiles(System.IO.Path.Combine(dataDirectory, "secure"));
                    host.Send("tap 1 Actions");
                    host.Send("Delete Code");
                    host.WaitFor("[Yes]");
                    host.Send("tap Yes");
                    host.WaitFor("(image LorviLin_Logo_White_Dark_Blue.png)");
                    Assert.DoesNotContain("1. Acme cat", host.Since());
                }
            }

            using (var host = new HostSession(dataDirectory))
            {
                host.WaitFor("You do not have any tokens.");
                Assert.Single(secureFiles.Except(System.IO.Directory.GetFiles(System.IO.Path.Combine(dataDirectory, "secure"))));
            }
        }

        [Fact]
        public void ATokenThatRequiresUnlockingLocksAndUnlocks()
        {
            // With flags=U, the row starts masked with an Unlock button.
            using (var host = Jobs.ScanToken($"otpauth://totp/LorviLin:dan?secret={Secret}&issuer=LorviLin&flags=U"))
            {
                host.WaitFor("1. dan  dan  ••••••  [Unlock]");
                host.Send("fingerprint off");
                host.Send("tap 1 Actions");
                host.Send("UnSecure Code");
                host.WaitFor("Device credential");
                host.Send("9999");
                host.WaitFor("1. dan  dan  ••••••");

                // Unlocking with 1234 shows the code and the Copy button.
                host.Send("tap 1 Unlock");
                host.WaitFor("Device credential");
                host.Send("1234");
                host.WaitFor("[Copy]");
                Assert.Matches(@"1\. dan  dan  \d{6}", host.Since());

                host.Send("tap 1 Actions");
                host.WaitFor("Secure Code");
                // Secure Code masks the row again.
                host.Send("Secure Code");
                host.WaitFor("1. dan  dan  ••••••");

                host.Send("fingerprint on");
                host.Send("tap 1 Unlock");
                host.WaitFor("Biometric prompt");
                // Failures in the analytics log are counted before the prompt is dismissed, so
                // only a new UnlockTokenFailed line satisfies the check.
                var analytics = Path.Combine(host.DataDirectory, "appcenter.log");
                var failures = Regex.Matches(File.ReadAllText(analytics), "UnlockTokenFailed").Count;
                host.Send("back");
                Jobs.Eventually(() => Regex.Matches(File.ReadAllText(analytics), "UnlockTokenFailed").Count > failures, "a dismissed prompt fails the unlock");
                host.Send("tap 1 Unlock");
                host.WaitFor("Biometric prompt");
                host.Send("touch");
                host.WaitFor("[Copy]");
                // Sleeping and resuming masks an unlocked token again.
                host.Send("sleep");
                host.Send("resume");
                host.WaitFor("1. dan  dan  ••••••");

                // With device locking off, unlocking is refused with an alert.
                host.Send("lock off");
                host.Send("tap 1 Unlock");
                host.WaitFor("Please enable device locking to use the authenticator app.");
            }
        }

        [Fact]
        public void TheActionsSheetOffersWhatFitsTheToken()
        {
            using (var host = AddManualToken("eve", Secret))
            {
                host.WaitFor("1. eve");
                host.Send("tap 1 Actions");
                // A plain token offers Delete Code, View Details and Cancel, and flags=P adds Push
                // Code.
                Assert.Contains("Buttons: [Delete Code] [View Details] [Cancel]", host.WaitFor("Action sheet"));
                host.Send("cancel");
                Jobs.ScanToken($"otpauth://totp/LorviLin:fay?secret={Secret}&issuer=LorviLin&flags=P", host);
                host.WaitFor("2. fay");
                host.Send("tap 2 Actions");
                Assert.Contains("Buttons: [Push Code] [Delete Code] [View Details] [Cancel]", host.WaitFor("Action sheet"));
                host.Send("cancel");
                Jobs.ScanToken($"otpauth://totp/LorviLin:gil?secret={Secret}&issuer=LorviLin&flags=PU", host);
                host.WaitFor("3. gil");
                host.Send("tap 3 Actions");
                // A locked flags=PU token offers only UnSecure Code. Once unlocked, it also offers
                // Secure Code and Password Reset.
                Assert.Contains("Buttons: [UnSecure Code] [Cancel]", host.WaitFor("Action sheet"));
                host.Send("UnSecure Code");
                host.WaitFor("Biometric prompt");
                host.Send("touch");
                host.Send("tap 3 Actions");
                Assert.Contains("Buttons: [Secure Code] [Push Code] [Delete Code] [View Details] [Password Reset] [Cancel]", host.WaitFor("Action sheet"));
            }
        }

        [Fact]
        public void TheMenuClosesOnASecondTap()
        {
            using (var host = new HostSession().Started())
            {
                host.Send("tap Menu");
                host.WaitFor("[Getting Started]");
                host.Send("tap Menu");
                // The second tap closes the menu, so its items are missing from the screen the
                // wait returns.
                Assert.DoesNotContain("[Getting Started]", host.WaitFor("=== Authenticator ==="));
            }
        }
    }
}

/*
 * Checks the host's work with a local enrolment server across enrolment, push fetching, scan
 * errors, unlocking and password reset. Each test first sets server state such as branding files,
 * users, safe locations or questions. It then drives the host with text commands and waits for
 * screen text. Finally it reads back what the server stored.
 */
using System;
using System.Text;
using SecEnrolServer;
using Xunit;

namespace ObriMex.Tests
{
    public class ServerJobsTests : IDisposable
    {
        /// <summary>
        /// A new server on a free port for each test instance, stopped in Dispose.
        /// </summary>
        private readonly EnrolServer _server = new EnrolServer(HostSession.FreePort());

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void ScanningTheServersQrCodeEnrolsRegistersAndBrandsTheToken()
        {
            // Branding is set before the scan, since the test expects the branding image on screen
            // right after enrolment.
            _server.Branding["app_strings_v9.txt"] = Encoding.UTF8.GetBytes("Color.PrimaryColor=#AA0000\nColor.SecondaryColor=#FFFFFF\nColor.TextColor=#111111");
            _server.Branding["logo.png"] = new byte[] { 0x89, 0x50, 0x4e, 0x47 };
            using (var host = Jobs.ScanToken(_server.CreateUser("alice", "AP")))
            {
                // The row holds the label, the user id and the code, separated by two spaces, as
                // the regexes elsewhere assume.
                host.WaitFor("1. Acme alice  alice  ");
                // A stored Seed and a non-empty PushToken show that enrolment and push
                // registration both reached the server.
                Assert.NotNull(_server.Users["alice"].Seed);
                Assert.False(string.IsNullOrEmpty(_server.Users["alice"].PushToken));
                Assert.Contains("(image from the organisation's branding)", host.Since());
            }
        }

        [Fact]
        public void PushButtonApprovesTheOpenLoginOrSaysNoneIsPending()
        {
            using (var host = Jobs.ScanToken(_server.CreateUser("bob", "AP")))
            {
                host.WaitFor("1. Acme bob");
                // The login is only opened on the server, with no push sent, so the host finds it
                // only when Check Approval asks.
                _server.OpenLogin("bob", "Sign in to payroll");
                host.Send("tap 1 Check Approval");
                host.WaitFor("Sign in to payroll");
                Jobs.Eventually(() => _server.Logins[0].Status == "approved", "login approved");

                // The first login is now approved, so a second tap finds nothing pending.
                host.Send("tap 1 Check Approval");
                host.WaitFor("All tokens are up to date.");
            }
        }
    
        [Fact]
        public void ScanErrorsShowTheirMessagesAndAStoppedServerStillAddsTheToken()
        {
            // An ordinary web address is not a token, so enrolment fails with the device message.
            using (var host = Jobs.ScanToken("https://example.com/not-a-token"))
            {
                host.WaitFor("Sorry Your Device has failed to complete enrolment.");
                host.Send("tap OK");
                host.WaitFor("=== Add Token ===");
                host.Send("tap Scan QR Code");
                host.WaitFor("(camera: scanning)");
                // A 14-character secret is refused as too long, the same length the manual entry
                // test rejects.
                host.Send("scan otpauth://totp/LorviLin:x?secret=ABCDEFGHIJKLMN");
                host.WaitFor("exceeds the allowed length");
                host.Send("tap OK");
                host.WaitFor("=== Add Token ===");

                // The QR code is taken before the server stops, so the scan must finish with no
                // server. The host still adds the token and shows a six-digit code on the Auto
                // Enrol screen.
                var qr = _server.CreateUser("frank", "A", 13);
                _server.Dispose();
                host.Send("tap Scan QR Code");
                host.WaitFor("(camera: scanning)");
                host.Send("scan " + qr);
                var screen = host.WaitFor("Auto Enrol");
                Assert.Matches(@"\n\d{6}\n", screen);
                host.Send("tap OK");
                host.WaitFor("1. Acme frank");
            }
        }

        [Fact]
        public void UnlockingChecksTheOrganisationsSafeLocations()
        {
            // One active safe location. The first position the host reports lies far from it,
            // while the second lies close to its centre.
            _server.SafeLocations.Add(new ObriMex.Models.SafeLocationModel { Latitude = 51.5, Longitude = -0.12, Radius = 5, IsActive = true });
            // The organisation's address here has no path.
            using (var host = Jobs.ScanToken(_server.CreateUser("gina", "AU").Replace("%2Facme", "")))
            {
                host.WaitFor("[Unlock]");
                host.Send("fingerprint off");
                host.Send("location on 48.85 2.35");
                host.Send("tap 1 Unlock");
                // Outside the location, unlocking stops at the Safe Radius alert and never reaches
                // the credential prompt.
                host.WaitFor("Safe Radius");
                host.Send("Ok");
                host.WaitFor("=== Authenticator ===");
                Assert.DoesNotContain("Device credential", host.Since());

                host.Send("location on 51.501 -0.125");
                host.Send("tap 1 Unlock");
                // Inside the location, the credential is asked for, and after it the row shows a
                // six-digit code.
                host.WaitFor("Device credential");
                host.Send("1234");
                host.WaitFor("1. Acme gina  gina  ");
                Assert.Matches(@"1\. Acme gina  gina  \d{6}", host.Since());
            }
        }

        [Fact]
        public void PasswordResetAsksTheQuestionsChecksThePolicyAndKeepsTheNewPassword()
        {
            var qr = _server.CreateUser("hugo", "APU");
            _server.AddQuestion("hugo", "First pet?", "Rex");
            using (var host = Jobs.ScanToken(qr))
            {
                host.WaitFor("1. Acme hugo");
                host.Send("tap 1 Unlock");
                // This token needs unlocking before its actions show. touch answers the biometric
                // prompt.
                host.WaitFor("Biometric prompt");
                host.Send("touch");
                host.WaitFor("[Copy]");
                host.Send("tap 1 Actions");
                host.WaitFor("Password Reset");
                host.Send("Password Reset");
                host.WaitFor("First pet?");
                // A wrong answer is refused with an alert, and the question is asked again.
                host.Send("Tom");
                host.WaitFor("Given answer is not correct.");
                host.Send("tap OK");
                host.WaitFor("First pet?");
                host.Send("Rex");
                host.WaitFor("Reset Password");
                // A weak password fails the policy with the upper case message. The strong one is
                // accepted, and the server keeps it exactly as typed.
                host.Send("type Password weak");
                host.Send("type ConfirmPassword weak");
                host.Send("tap CONFIRM");
                host.WaitFor("Password should contain at least one upper case letter.");
                host.Send("tap OK");
                host.WaitFor("Reset Password");
                host.Send("type Password Str0ng!Pass");
                host.Send("type ConfirmPassword Str0ng!Pass");
                host.Send("tap CONFIRM");
                host.WaitFor("Password is updated successfully!");
                Assert.Equal("Str0ng!Pass", _server.Users["hugo"].Password);
            }
        }
    }
}

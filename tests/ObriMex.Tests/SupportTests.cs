/*
 * Covers the support screens. The About page's device facts and links are checked, along with the
 * Getting Started text and the help link. Logs are emailed, and an error report is mailed through
 * a local SMTP relay to a recipient taken from the server's branding. Browser and email actions
 * appear in the output as lines starting with >, which the tests wait for.
 */
using System;
using System.Linq;
using System.Text;
using SecEnrolServer;
using SmtpRelay;
using Xunit;

namespace ObriMex.Tests
{
    public class SupportTests
    {
        [Fact]
        public void AboutShowsTheDeviceAndVersionAndItsLinksOpenTheBrowser()
        {
            using (var host = new HostSession().Started())
            {
                host.Send("tap Menu");
                host.Send("tap About");
                var screen = host.WaitFor("ScreenWidth::");
                // Exact values are matched, so the host must always report the same device and app
                // version.
                foreach (var fact in new[] { "Platform:: Android", "OS:: Android", "Version:: 13", "Manufacturer:: Google", "Model:: Pixel 7", "ScreenHeight:: 2400", "ScreenWidth:: 1080", "Version: 2.1.0 (57)" })
                {
                    Assert.Contains(fact, screen);
                }

                foreach (var link in new[] { "https://www.lorvilin.example/", "https://github.com/zxing/zxing", "http://www.apache.org" })
                {
                    // After each link, back must return to About before the next link is tapped.
                    host.Send("tap " + link);
                    host.WaitFor("> Browser: " + link);
                    host.Send("back");
                    host.WaitFor("=== About ===");
                }
            }
        }

        [Fact]
        public void GettingStartedShowsTheOptionNameInBoldAndHelpOpensTheGuide()
        {
            using (var host = new HostSession().Started())
            {
                host.Send("tap Menu");
                host.Send("tap Getting Started");
                // The option name is wrapped in ** markers, which the test takes as the bold text.
                Assert.Contains("choose **Edit Token** and select", host.WaitFor("3.0 Use Authenticator Application"));
                host.Send("tap Back");
                host.Send("tap Menu");
                host.Send("tap Online Help");
                host.WaitFor("> Browser: https://www.lorvilin.example/user-guide");
            }
        }

        [Fact]
        public void LogsAreEmailedToAValidAddressOnly()
        {
            using (var host = new HostSession().Started())
            {
                host.Send("tap Menu");
                host.Send("tap Logs");
                // Text that is not an email address is refused with an alert, which OK dismisses.
                host.Send("type UserIdEntry not an address");
                host.Send("tap Send");
                host.WaitFor("Please make sure you have entered correct email.");
                host.Send("OK");
                host.Send("type UserIdEntry support@acme.example");
                host.Send("tap Send");
                // The email carries the address, the device model and log lines such as the
                // TokensPage Init entry.
                var email = host.WaitFor("> Email");
                Assert.Contains("support@acme.example", email);
                Assert.Contains("Device Model: Pixel 7", email);
                Assert.Contains("TokensPage Init", email);
            }
        }

        [Fact]
        public void ErrorReportIsMailedToTheBrandedRecipient()
        {
            using (var smtp = new SmtpRelayServer(0))
            using (var server = new EnrolServer(HostSession.FreePort()))
            {
                // The branded recipient value is a domain. The assertion below expects the mail to
                // go to a support mailbox at that domain.
                server.Branding["app_strings_v9.txt"] = Encoding.UTF8.GetBytes("TokenType=support\nDebugErrorReportRecipient=acme.example\nAboutScreenTitle=About Acme");
                // OBRIMEX_SMTP_RELAY points the host at the relay's port, and null lets the
                // session use a new data directory.
                using (var host = new HostSession(null, ("OBRIMEX_SMTP_RELAY", $"localhost:{smtp.Port}")).Started())
                {
                    host.Send("tap Menu");
                    host.Send("tap Send Error Report");
                    host.WaitFor("Send Error Report");
                    // Sending answer with no text is refused with a request for a description.
                    host.Send("answer");
                    host.WaitFor("Please enter a description of the issue.\n");
                    host.Send("tap OK");
                    host.Send("tap Menu");
                    host.Send("tap Send Error Report");
                    host.WaitFor("Send Error Report");
                    host.Send("The code is wrong");
                    // Before the scan brings the branding, sending the report fails. After the
                    // scan, the same text is sent successfully.
                    host.WaitFor("Failed to send error report");
                    host.Send("tap OK");

                    Jobs.ScanToken(server.CreateUser("ned", "AP"), host);
                    host.WaitFor("1. Acme ned");
                    host.Send("tap Menu");
                    host.Send("tap About");
                    host.WaitFor("=== About Acme ===");
                    host.Send("tap Back");
                    host.Send("tap Menu");
                    host.Send("tap Send Error Report");
                    host.WaitFor("Send Error Report");
                    host.Send("The code is wrong");
                    host.WaitFor("Error report sent successfully");
                }

                // The failed attempt sent nothing, so exactly one message reached the relay.
                var mail = smtp.Messages.Single();
                Assert.Equal("support@acme.example", mail.To.Single());
                Assert.Contains("Log - The code is wrong", mail.Data);
                Assert.Contains("Model: Pixel 7", mail.Data);
            }
        }
    }
}

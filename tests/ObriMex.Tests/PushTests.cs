/*
 * Drives the app host through push-approval flows against a local enrolment server. Each test
 * enrols a token by scanning a QR code from the server, then opens logins on the server. It feeds
 * those logins to the host as push command lines, then checks both the host's screen text and the
 * status the server recorded. xUnit makes a new instance for each test, so every test gets its own
 * server. Indexes such as Logins[0] therefore count only the logins that test opened, in the order
 * it opened them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SecEnrolServer;
using Xunit;

namespace ObriMex.Tests
{
    public class PushTests : IDisposable
    {
        /// <summary>
        /// The server listens on a port from HostSession.FreePort, and its user and login lists
        /// belong to this test instance alone.
        /// </summary>
        private readonly EnrolServer _server = new EnrolServer(HostSession.FreePort());

        /// <summary>
        /// xUnit calls this after each test, so the server is stopped even when an assertion fails.
        /// </summary>
        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Builds a host command of the form push key="value" key="value" from the login data, in
        /// the dictionary's enumeration order. For example, {a: 1, b: x y} becomes push a="1" b="x
        /// y".
        /// </summary>
        private static string PushLine(Dictionary<string, string> data)
        {
            return "push " + string.Join(" ", data.Select(d => $"{d.Key}=\"{d.Value}\""));
        }

        [Fact]
        public void StartRegistersThePushTokenWithTheServerOfEveryPushToken()
        {
            // Kept after the first host is disposed, so the second session reopens the same stored
            // token without scanning.
            string dataDirectory;
            using (var host = Jobs.ScanToken(_server.CreateUser("ivy", "AP")))
            {
                dataDirectory = host.DataDirectory;
                host.WaitFor("1. Acme ivy");
            }

            // The first start must already have registered a token. Clearing it on the server
            // means the later equality can hold only if the restarted host sends it again.
            var pushToken = _server.Users["ivy"].PushToken;
            Assert.False(string.IsNullOrEmpty(pushToken));
            _server.Users["ivy"].PushToken = null;
            using (var host = new HostSession(dataDirectory))
            {
                Jobs.Eventually(() => _server.Users["ivy"].PushToken == pushToken, "push token registered at start");
            }
        }

        [Fact]
        public void ForegroundPushShowsTheRequestAndAllowOrDenyAnswersIt()
        {
            using (var host = Jobs.ScanToken(_server.CreateUser("carol", "AP")))
            {
                host.WaitFor("1. Acme carol");
                // OpenLogin records a pending login on the server and returns the data that
                // PushLine turns into the push the host receives.
                host.Send(PushLine(_server.OpenLogin("carol", "Sign in to mail")));
                host.WaitFor("Sign in to mail : Acme carol");
                // The answer given in the dialog must reach the server. The host then shows Done,
                // which OK dismisses before the next push.
                host.Send("Allow");
                Jobs.Eventually(() => _server.Logins[0].Status == "approved", "login approved");
                host.WaitFor("Done");
                host.Send("OK");

                host.Send(PushLine(_server.OpenLogin("carol", "Sign in to chat")));
                // Only the Deny button is awaited, since the dialog text was already checked on
                // the first push.
                host.WaitFor("[Deny]");
                host.Send("Deny");
                Jobs.Eventually(() => _server.Logins[1].Status == "denied", "login denied");
            }
        }

        [Fact]
        public void BackgroundPushPostsANotificationWhoseActionsAnswerIt()
        {
            using (var host = Jobs.ScanToken(_server.CreateUser("dave", "AP")))
            {
                host.WaitFor("1. Acme dave");
                // With the host asleep, the push is expected as a notification offering Deny and
                // Allow actions instead of a dialog.
                host.Send("sleep");
                host.Send(PushLine(_server.OpenLogin("dave", "Sign in to files")));
                host.WaitFor("Actions: Deny | Allow");
                host.Send("notification accept");
                Jobs.Eventually(() => _server.Logins[0].Status == "approved", "login approved");

                host.Send(PushLine(_server.OpenLogin("dave", "Sign in to wiki")));
                // Waiting for the new text first ensures the next action is sent once this
                // notification is showing.
                host.WaitFor("Sign in to wiki");
                host.Send("notification deny");
                Jobs.Eventually(() => _server.Logins[1].Status == "denied", "login denied");

                host.Send(PushLine(_server.OpenLogin("dave", "Sign in to mail")));
                host.WaitFor("Sign in to mail");
                // Opening the notification, rather than using one of its actions, brings up the
                // in-app dialog, which is then answered like a foreground push.
                host.Send("notification open");
                host.WaitFor("[Allow]");
                host.Send("Allow");
                Jobs.Eventually(() => _server.Logins[2].Status == "approved", "login approved from the opened notification");

                // Sleeping again and locking the screen checks that a notification action still
                // answers the login on a locked device.
                host.Send("sleep");
                host.Send("screen locked");
                host.Send(PushLine(_server.OpenLogin("dave", "Sign in locked")));
                host.WaitFor("Sign in locked");
                host.Send("notification accept");
                Jobs.Eventually(() => _server.Logins[3].Status == "approved", "login approved from the locked screen");
            }
        }

        [Fact]
        public void ANotificationAnswersItsOwnRequestWhateverArrivesAfterIt()
        {
            using (var host = Jobs.ScanToken(_server.CreateUser("kim", "AP")))
            {
                host.WaitFor("1. Acme kim");
                // A second user's token is enrolled into the same host, so pushes for two tokens
                // arrive side by side.
                Jobs.ScanToken(_server.CreateUser("lee", "AP"), host);
                host.WaitFor("2. Acme lee");
                host.Send("sleep");
                host.Send(PushLine(_server.OpenLogin("kim", "Sign in to files")));
                host.WaitFor("Actions: Deny | Allow");
                // A push the server never opened arrives between the notification and its action.
                // The deny must still land on Logins[0].
                host.Send("push lorvilin=AAAAAAAAAA text=\"Not yours\"");
                host.Send("notification deny");
                Jobs.Eventually(() => _server.Logins[0].Status == "denied", "the notification's own request denied");

                host.Send(PushLine(_server.OpenLogin("kim", "Sign in to wiki")));
                host.WaitFor("Sign in to wiki");
                // Two notifications for different tokens are now posted. The deny must reach the
                // newest login, Logins[2], while the earlier Logins[1] stays pending.
                host.Send(PushLine(_server.OpenLogin("lee", "Sign in to chat")));
                host.WaitFor("Sign in to chat");
                host.Send("notification deny");
                Jobs.Eventually(() => _server.Logins[2].Status == "denied", "the newest notification's request denied");
                Assert.Equal("pending", _server.Logins[1].Status);

                host.Send(PushLine(_server.OpenLogin("lee", "Sign in to mail")));
                host.WaitFor("Sign in to mail");
                // Opening shows the dialog labelled with the notification's own token, not the one
                // from the first enrolment.
                host.Send("notification open");
                host.WaitFor("Sign in to mail : Acme lee");
            }
        }

        [Fact]
        public void APushThatRequiresAuthenticationOrLocationAsksForThemFirst()
        {
            using (var host = Jobs.ScanToken(_server.CreateUser("erin", "AP")))
            {
                host.WaitFor("1. Acme erin");
                // With fingerprint off, the host falls back to the device credential prompt. The
                // location command sets the coordinates the host reports.
                host.Send("fingerprint off");
                host.Send("location on 52.2 0.12");
                // bioAuth and location make the host ask for the credential and its position
                // before the answer is sent.
                host.Send(PushLine(_server.OpenLogin("erin", "Needs PIN", bioAuth: true, location: true)));
                host.WaitFor("[Allow]");
                host.Send("Allow");
                host.WaitFor("Device credential");
                // In this host 0000 is rejected and 1234 accepted, as the two halves of the test
                // show. A rejected credential returns to the token list and leaves the login
                // pending.
                host.Send("0000");
                host.WaitFor("=== Authenticator ===");
                Assert.Equal("pending", _server.Logins[0].Status);

                host.Send(PushLine(_server.OpenLogin("erin", "Needs PIN again", bioAuth: true, location: true)));
                host.WaitFor("[Allow]");
                host.Send("Allow");
                host.WaitFor("Device credential");
                host.Send("1234");
                Jobs.Eventually(() => _server.Logins[1].Status == "approved", "login approved after the PIN");
                // The server receives the coordinates set earlier, stored as strings.
                Assert.Equal(("52.2", "0.12"), (_server.Logins[1].Latitude, _server.Logins[1].Longitude));
            }
        }

        [Fact]
        public void APasswordResetPushLeadsAfterAuthenticationToTheResetFlow()
        {
            var qr = _server.CreateUser("gus", "AP");
            // The question exists on the server before enrolment, and the reset flow shows it once
            // the credential is accepted.
            _server.AddQuestion("gus", "Home town?", "Leeds");
            using (var host = Jobs.ScanToken(qr))
            {
                host.WaitFor("1. Acme gus");
                host.Send("fingerprint off");
                // A passwordReset push leads, after Allow and the credential, to the question
                // screen rather than only answering the login.
                host.Send(PushLine(_server.OpenLogin("gus", "Reset your password", passwordReset: true)));
                host.WaitFor("[Allow]");
                host.Send("Allow");
                host.WaitFor("Device credential");
                host.Send("1234");
                host.WaitFor("Home town?");
            }
        }

        [Fact]
        public void APushForNoTokenOrWithoutPayloadShowsAndPostsNothing()
        {
            using (var host = Jobs.ScanToken(_server.CreateUser("hal", "AP")))
            {
                host.WaitFor("1. Acme hal");
                // Pushes the server never opened, and one with no lorvilin field, are tried both
                // awake and asleep. The whole session output must then contain no dialog and no
                // notification.
                host.Send("push lorvilin=AAAAAAAAAA text=\"Not yours\"");
                host.Send("push text=\"No payload\"");
                host.Send("sleep");
                host.Send("push lorvilin=AAAAAAAAAA text=\"Not yours\"");
                host.WaitFor("=== home screen");
                Assert.DoesNotContain("> Dialog", host.All());
                Assert.DoesNotContain("Notification:", host.All());
            }
        }
    }
}

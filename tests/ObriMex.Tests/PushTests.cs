using System;
using System.IO;
using System.Linq;
using SecEnrolServer;
using Xunit;

namespace ObriMex.Tests
{
    public class PushTests : IDisposable
    {
        private readonly EnrolServer _server = new EnrolServer(HostSession.FreePort());

        public void Dispose()
        {
            _server.Dispose();
        }

        private static string PushLine(System.Collections.Generic.Dictionary<string, string> data)
        {
            return "push " + string.Join(" ", data.Select(d => $"{d.Key}=\"{d.Value}\""));
        }

        [Fact]
        public void ForegroundPushShowsTheRequestAndAllowApprovesIt()
        {
            using (var host = Jobs.ScanToken(_server.CreateUser("carol", "AP")))
            {
                host.WaitFor("1. Acme carol");
                host.Send(PushLine(_server.OpenLogin("carol", "Sign in to mail")));
                host.WaitFor("[Allow]");
                host.Send("Allow");
                Jobs.Eventually(() => _server.Logins[0].Status == "approved", "login approved");
                File.WriteAllText("/tmp/pushfg.txt", host.All());
            }
        }

        [Fact]
        public void BackgroundPushPostsANotificationWhoseActionsAnswerIt()
        {
            using (var host = Jobs.ScanToken(_server.CreateUser("dave", "AP")))
            {
                host.WaitFor("1. Acme dave");
                host.Send("sleep");
                host.Send(PushLine(_server.OpenLogin("dave", "Sign in to files")));
                host.WaitFor("Notification:");
                host.Send("notification accept");
                Jobs.Eventually(() => _server.Logins[0].Status == "approved", "login approved");
                host.Send(PushLine(_server.OpenLogin("dave", "Sign in to wiki")));
                host.WaitFor("Sign in to wiki");
                host.Send("notification deny");
                Jobs.Eventually(() => _server.Logins[1].Status == "denied", "login denied");
                File.WriteAllText("/tmp/pushbg.txt", host.All());
            }
        }
    }
}

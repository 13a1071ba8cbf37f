// Stand-in for the support mail server: a plain SMTP receiver on loopback that keeps every
// message it is given (in memory and as .eml files in its folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpRelay
{
    public class MailMessageRecord
    {
        public string From;
        public List<string> To = new List<string>();
        public string Data;
    }

    public class SmtpRelayServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly string _folder;

        public List<MailMessageRecord> Messages { get; } = new List<MailMessageRecord>();
        public int Port { get; }

        public SmtpRelayServer(int port, string folder = null)
        {
            _folder = folder;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Talk(client));
            }
        }

        private void Talk(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost SMTP stand-in");
                var message = new MailMessageRecord();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.ToUpperInvariant();
                    if (command.StartsWith("EHLO") || command.StartsWith("HELO"))
                    {
                        writer.WriteLine("250 localhost");
                    }
                    else if (command.StartsWith("MAIL FROM:"))
                    {
                        message = new MailMessageRecord { From = line.Substring(10).Trim(' ', '<', '>') };
                        writer.WriteLine("250 OK");
                    }
                    else if (command.StartsWith("RCPT TO:"))
                    {
                        message.To.Add(line.Substring(8).Trim(' ', '<', '>'));
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        }

                        message.Data = data.ToString();
                        Keep(message);
                        writer.WriteLine("250 OK: queued");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    else if (command == "RSET" || command == "NOOP")
                    {
                        // RSET only answers 250 here and keeps the sender and recipients already
                        // given, unlike SMTP, where RSET discards the transaction in progress; a
                        // later RCPT TO without a new MAIL FROM adds to the same message.
                        writer.WriteLine("250 OK");
                    }
                    else
                    {
                        writer.WriteLine("502 Command not implemented");
                    }
                }
            }
        }

        private void Keep(MailMessageRecord message)
        {
            lock (Messages)
            {
                Messages.Add(message);
                if (_folder != null)
                {
                    Directory.CreateDirectory(_folder);
                    File.WriteAllText(Path.Combine(_folder, $"message{Messages.Count}.eml"), message.Data);
                }
            }

            Console.WriteLine($"Mail from {message.From} to {string.Join(", ", message.To)}, {message.Data.Length} characters");
        }

        /// <summary>
        /// dotnet run --project stubs/SmtpRelay -- [port] [folder]
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 2525;
            using (var server = new SmtpRelayServer(port, args.Length > 1 ? args[1] : "mail"))
            {
                Console.WriteLine($"SMTP stand-in on localhost:{server.Port}; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}

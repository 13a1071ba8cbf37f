// Console of the enrolment server stand-in: a person creates users, opens logins and reads
// outcomes here. Start: dotnet run --project stubs/SecEnrolServer -- [port]
using System;
using System.Linq;
using System.Text;
using ObriMex.Helpers;
using ObriMex.Models;

namespace SecEnrolServer
{
    public static class Program
    {
        // A blank 1x1 PNG stands in for the organisation's logo.
        private const string BlankPng = "89504e470d0a1a0a0000000d49484452000000010000000108060000001f" +
                                        "15c4890000000b49444154789c6360000200000500017a5eab3f0000000049454e44ae426082";

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(Environment.GetEnvironmentVariable("SECENROL_PORT") ?? "5080");
            using (var server = new EnrolServer(port))
            {
                Console.WriteLine($"Enrolment server at {server.OrganizationUrl}");
                Console.WriteLine("Commands: user <id> [flags] [13|16] | question <id> <answer> <question> | login <id> [bioauth] [location] [passwordreset] [message]");
                Console.WriteLine("          safe <latitude> <longitude> <radius km> | brand <primary> <secondary> <text> [key=value ...] | logins | users | quit");
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    try
                    {
                        Run(server, line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error: " + ex.Message);
                    }
                }
            }
        }

        private static void Run(EnrolServer server, string[] words)
        {
            if (words.Length == 0)
            {
                return;
            }

            switch (words[0])
            {
                case "user":
                    Console.WriteLine(server.CreateUser(words[1], words.Length > 2 ? words[2] : "AP", words.Length > 3 ? int.Parse(words[3]) : 16));
                    break;
                case "question":
                    server.AddQuestion(words[1], string.Join(" ", words.Skip(3)), words[2]);
                    break;
                case "login":
                    var options = words.Skip(2).ToList();
                    var message = string.Join(" ", options.Where(o => o != "bioauth" && o != "location" && o != "passwordreset"));
                    var data = server.OpenLogin(words[1], message.Length > 0 ? message : "Login request",
                        options.Contains("bioauth"), options.Contains("location"), options.Contains("passwordreset"));
                    Console.WriteLine("push " + string.Join(" ", data.Select(d => d.Value.Contains(' ') ? $"{d.Key}=\"{d.Value}\"" : $"{d.Key}={d.Value}")));
                    break;
                case "safe":
                    server.SafeLocations.Add(new SafeLocationModel
                    {
                        Id = server.SafeLocations.Count + 1,
                        Latitude = double.Parse(words[1]),
                        Longitude = double.Parse(words[2]),
                        Radius = int.Parse(words[3]),
                        OrganizationCode = "localhost",
                        IsActive = true
                    });
                    break;
                case "brand":
                    var strings = $"Color.PrimaryColor={words[1]}\nColor.SecondaryColor={words[2]}\nColor.TextColor={words[3]}\n" +
                                  string.Join("\n", words.Skip(4));
                    server.Branding["app_strings_v9.txt"] = Encoding.UTF8.GetBytes(strings);
                    server.Branding["logo.png"] = SoftTokenBase32Helper.HexToBuffer(BlankPng);
                    break;
                case "logins":
                    foreach (var login in server.Logins)
                    {
                        Console.WriteLine($"{login.Id} {login.User} {login.Status} {login.Latitude} {login.Longitude}");
                    }
                    break;
                case "users":
                    foreach (var user in server.Users.Values)
                    {
                        Console.WriteLine($"{user.Id} enrolled:{user.Seed != null} push:{user.PushToken} password:{user.Password}");
                    }
                    break;
                default:
                    Console.WriteLine("unknown command");
                    break;
            }
        }
    }
}

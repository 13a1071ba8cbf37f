// Stand-in for the organisation's enrolment and authentication server: the protocol that
// WebServices speaks, on loopback, with the project's own token algorithms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.Services;

namespace SecEnrolServer
{
    public class User
    {
        public string Id;
        public string Secret;
        public string Flags;
        public string Password;
        public byte[] Seed;
        public string PushToken;
        public string Platform;
        public List<(int Id, string Question, string Answer)> Questions = new List<(int, string, string)>();
    }

    public class Login
    {
        public int Id;
        public string User;
        public string Challenge;
        public string Message;
        public string Status = "pending";
        public string Latitude;
        public string Longitude;
    }

    /// <summary>
    /// Serves POST {org url}/secenrol/enrol.exe?ZenraroOnline=9000 (ACTION form bodies, answered in
    /// KEY:VALUE lines, JSON for the question actions) and GET
    /// /ApiGateway/api/organization/SafeLocations/allByOrgCode/{code}. Users, devices, logins,
    /// questions, passwords, branding and safe locations are kept in memory.
    /// </summary>
    public class EnrolServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly PasscodeService _passcodes = new PasscodeService();
        private readonly object _lock = new object();
        private int _nextId = 1;

        public Dictionary<string, User> Users { get; } = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        public List<Login> Logins { get; } = new List<Login>();
        public List<SafeLocationModel> SafeLocations { get; } = new List<SafeLocationModel>();

        /// <summary>
        /// Branding files by name (app_strings_v9.txt, logo.png), sent to devices that lack them.
        /// </summary>
        public Dictionary<string, byte[]> Branding { get; } = new Dictionary<string, byte[]>();

        public int Port { get; }
        public string OrganizationUrl => $"http://localhost:{Port}/acme";

        public EnrolServer(int port)
        {
            Port = port;
            _listener.Prefixes.Add($"http://localhost:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Issues a secret of 13 or 16 Base32 characters and returns the enrolment QR text.
        /// </summary>
        public string CreateUser(string userId, string flags = "AP", int secretLength = 16)
        {
            var secret = SoftTokenBase32Helper.Base32Encode(RandomNumberGenerator.GetBytes(10)).Substring(0, secretLength);
            lock (_lock)
            {
                Users[userId] = new User { Id = userId, Secret = secret, Flags = flags };
            }

            return $"otpauth://totp/LorviLin:{Uri.EscapeDataString(userId)}?secret={secret}&issuer=LorviLin&period=30" +
                   $"&flags={flags}&display={Uri.EscapeDataString("Acme " + userId)}&secenrol={Uri.EscapeDataString(OrganizationUrl)}";
        }

        public void AddQuestion(string userId, string question, string answer)
        {
            lock (_lock)
            {
                var user = Users[userId];
                user.Questions.Add((user.Questions.Count + 1, question, answer));
            }
        }

        /// <summary>
        /// Opens a login for an enrolled user and returns the push data its device is sent.
        /// </summary>
        public Dictionary<string, string> OpenLogin(string userId, string message = "Login request", bool bioAuth = false, bool location = false, bool passwordReset = false)
        {
            lock (_lock)
            {
                var user = Users[userId];
                if (user.Seed == null)
                {
                    throw new InvalidOperationException($"{userId} has not enrolled a device");
                }

                var login = new Login
                {
                    Id = _nextId++,
                    User = user.Id,
                    Challenge = SoftTokenBase32Helper.BufferToHex(RandomNumberGenerator.GetBytes(8), "", ""),
                    Message = $"{message}|{user.Id}|Acme|{OrganizationUrl}"
                };
                Logins.Add(login);

                var first = RandomNumberGenerator.GetInt32(26);
                var second = RandomNumberGenerator.GetInt32(26);
                var hash = SoftTokenBase32Helper.Base32EncodeTwoIntegers(
                    int.Parse(_passcodes.GeneratePasscode(user.Seed, first)),
                    int.Parse(_passcodes.GeneratePasscode(user.Seed, second)));
                var data = new Dictionary<string, string>
                {
                    { "lorvilin", $"{(char)('A' + first)}{(char)('A' + second)}{hash}" },
                    { "text", message },
                    { "title", "Acme" }
                };
                if (bioAuth) data["bioauth"] = "True";
                if (location) data["location"] = "True";
                if (passwordReset) data["passwordreset"] = "True";
                return data;
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Respond(context));
            }
        }

        private void Respond(HttpListenerContext context)
        {
            var status = 200;
            string reply;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "GET" && path.StartsWith("/ApiGateway/api/organization/SafeLocations/allByOrgCode/", StringComparison.OrdinalIgnoreCase))
                {
                    lock (_lock)
                    {
                        var code = path.Substring(path.LastIndexOf('/') + 1);
                        reply = JsonConvert.SerializeObject(code.Equals("localhost", StringComparison.OrdinalIgnoreCase) ? SafeLocations : new List<SafeLocationModel>());
                    }
                }
                else if (context.Request.HttpMethod == "POST" && path.EndsWith("/secenrol/enrol.exe", StringComparison.OrdinalIgnoreCase)
                         && context.Request.QueryString["ZenraroOnline"] == "9000")
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }

                    lock (_lock)
                    {
                        reply = Handle(body);
                    }
                }
                else
                {
                    status = 404;
                    reply = "";
                }
            }
            catch (Exception ex)
            {
                status = 500;
                reply = ex.Message;
            }

            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Handle(string body)
        {
            var signatureAt = body.LastIndexOf("&SIGNATURE=", StringComparison.Ordinal);
            var content = signatureAt < 0 ? body : body.Substring(0, signatureAt);
            var signature = signatureAt < 0 ? "" : Uri.UnescapeDataString(body.Substring(signatureAt + 11));
            var form = content.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "", StringComparer.OrdinalIgnoreCase);
            var action = form.GetValueOrDefault("ACTION");

            if (!Users.TryGetValue(form.GetValueOrDefault("USERID") ?? "", out var user))
            {
                return Result("UNKNOWNUSER", "Unknown user");
            }

            if (action == "ENROL")
            {
                return Enrol(user, form, content, signature);
            }

            if (user.Seed == null || !SignatureMatches(content, signature, user.Seed))
            {
                return Result("BADSIGNATURE", "Signature does not match");
            }

            if (form.ContainsKey("SOFTTOKEN") && !PasscodeMatches(user.Seed, form["SOFTTOKEN"]))
            {
                return action == "VERIFYUSERSECRETQUESTION" ? "false" : Result("BADSOFTTOKEN", "Passcode does not match");
            }

            switch (action)
            {
                case "REGISTER":
                    user.PushToken = form.GetValueOrDefault("DATA");
                    user.Platform = form.GetValueOrDefault("PLATFORM");
                    return Result("OK") + Resources(form.GetValueOrDefault("HASHES"));
                case "GETPENDING":
                    var pending = Logins.LastOrDefault(l => l.User == user.Id && l.Status == "pending");
                    if (pending == null)
                    {
                        return Result("NOPENDING") + Resources(form.GetValueOrDefault("HASHES"));
                    }

                    return Result("OK", pending.Message) + $"CHALLENGE:{pending.Challenge}\n" + Resources(form.GetValueOrDefault("HASHES"));
                case "ACCEPT":
                case "DENY":
                    var login = Logins.LastOrDefault(l => l.User == user.Id && l.Status == "pending" && l.Challenge == form.GetValueOrDefault("CHALLENGE"));
                    if (login == null)
                    {
                        return Result("NOPENDING", "No pending login for this challenge");
                    }

                    if (action == "ACCEPT" && !ChallengeResponseMatches(user.Seed, login.Challenge, form.GetValueOrDefault("CHALLENGERESPONSE")))
                    {
                        return Result("BADRESPONSE", "Challenge response does not match");
                    }

                    login.Status = action == "ACCEPT" ? "approved" : "denied";
                    login.Latitude = form.GetValueOrDefault("LATITUDE");
                    login.Longitude = form.GetValueOrDefault("LONGITUDE");
                    return Result("OK");
                case "GETUSERSECRETQUESTION":
                    return JsonConvert.SerializeObject(user.Questions.Select(q => new SecretQuestionResponseModel
                    {
                        ImportSequence = q.Id,
                        OrganizationQuestionSecretId = q.Id,
                        Question = q.Question
                    }));
                case "VERIFYUSERSECRETQUESTION":
                    var question = user.Questions.FirstOrDefault(q => q.Id.ToString() == form.GetValueOrDefault("QuestionId"));
                    return (question.Answer != null && question.Answer.Equals(form.GetValueOrDefault("SecretAnswer")?.Trim(), StringComparison.OrdinalIgnoreCase)) ? "true" : "false";
                case "FORGOTPASSWORD":
                    user.PushToken = form.GetValueOrDefault("DATA");
                    return Result("OK");
                case "RESETPASSWORD":
                    user.Password = form.GetValueOrDefault("DATA");
                    return Result("OK", "Password updated");
                default:
                    return Result("UNKNOWNACTION");
            }
        }

        /// <summary>
        /// The check code gives the three-digit suffix of a split secret and the first three
        /// digits of a current passcode; the signature must then match the enrolled seed.
        /// </summary>
        private string Enrol(User user, Dictionary<string, string> form, string content, string signature)
        {
            if (!QrResultParser.TryParse(form.GetValueOrDefault("SOFTTOKENURL"), out var qr) || !qr.Secret.Equals(user.Secret, StringComparison.OrdinalIgnoreCase))
            {
                return Result("BADTOKEN", "Token was not issued to this user");
            }

            var checkCode = form.GetValueOrDefault("CHECKCODE") ?? "";
            if (checkCode.Length != 6 || !int.TryParse(checkCode.Substring(0, 3), out var suffix))
            {
                return Result("BADCHECKCODE", "Check code is not valid");
            }

            var seed = user.Secret.Length == 13
                ? SeedHelper.ExpandSeed(SoftTokenBase32Helper.Base32Decode(SeedHelper.GetTemporarySeed(user.Secret)), suffix)
                : SoftTokenBase32Helper.Base32Decode(user.Secret);
            var counter = _passcodes.GetCounter(30);
            if (!Enumerable.Range(counter - 1, 3).Any(c => _passcodes.GeneratePasscode(seed, c).StartsWith(checkCode.Substring(3))))
            {
                return Result("BADCHECKCODE", "Check code does not match");
            }

            if (!SignatureMatches(content, signature, seed))
            {
                return Result("BADSIGNATURE", "Signature does not match");
            }

            user.Seed = seed;
            return Result("OK");
        }

        private bool SignatureMatches(string content, string signature, byte[] seed)
        {
            var secret = SoftTokenBase32Helper.Base32Encode(seed);
            var hashedSeed = SeedHelper.GenerateSeedHash(_passcodes, secret, 83, 73) + SeedHelper.GenerateSeedHash(_passcodes, secret, 71, 78);
            using (var sha = SHA256.Create())
            {
                var expected = SoftTokenBase32Helper.BufferToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(content + hashedSeed)), "", "");
                return expected == signature;
            }
        }

        private bool PasscodeMatches(byte[] seed, string passcode)
        {
            var counter = _passcodes.GetCounter(30);
            return Enumerable.Range(counter - 1, 3).Any(c => _passcodes.GeneratePasscode(seed, c) == passcode);
        }

        /// <summary>
        /// The response holds the passcodes of the seed followed by the challenge bytes for the
        /// current and next period; the first must fit one of the periods around now.
        /// </summary>
        private bool ChallengeResponseMatches(byte[] seed, string challenge, string response)
        {
            var first = response?.Split(' ')[0];
            return PasscodeMatches(seed.Concat(SoftTokenBase32Helper.HexToBuffer(challenge)).ToArray(), first);
        }

        private string Resources(string hashes)
        {
            var known = (hashes ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(h => h.Split(':')).Where(h => h.Length == 2).ToDictionary(h => h[0], h => h[1]);
            var lines = new StringBuilder();
            foreach (var file in Branding)
            {
                var hash = SoftTokenBase32Helper.BufferToHex(SHA256.HashData(file.Value), "", "");
                if (known.GetValueOrDefault(file.Key) != hash)
                {
                    lines.Append("RESOURCE:").Append(Uri.EscapeDataString(file.Key + ":" + SoftTokenBase32Helper.BufferToHex(file.Value, "", ""))).Append('\n');
                }
            }

            return lines.ToString();
        }

        private static string Result(string result, string message = null)
        {
            return "VERSION:9000\nRESULT:" + result + "\n" + (message == null ? "" : "MESSAGE:" + Uri.EscapeDataString(message) + "\n");
        }
    }
}

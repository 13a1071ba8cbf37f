/*
 * Emails the app log to a support mailbox. On a thread-pool task it gathers the logger's content,
 * falling back to the in-memory history when that is short, and puts the device info text first.
 * It sends this over authenticated SMTP with SSL, or through a plain relay named by an environment
 * variable. Failures are logged and rethrown, so the returned task faults.
 */
using Plugin.SimpleLogger;
using ObriMex.Core;
using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace ObriMex.Services
{
    public class SupportService : ISupportService
    {
        private readonly ITranslationService _translationService;
        private readonly IDeviceInfoService _deviceInfoService;

        public SupportService(ITranslationService translationService, IDeviceInfoService deviceInfoService)
        {
            _translationService = translationService;
            _deviceInfoService = deviceInfoService;
        }

        public Task EmailLogAsync(string msg)
        {
            return Task.Run(() =>
            {
                // The password is copied character by character into a SecureString for
                // NetworkCredential. It is disposed on both the success and the failure path.
                var keys = new System.Security.SecureString();
                try
                {
                    MailAddress from = new MailAddress("debug@mail.example", "Debug");
                    // The recipient is built from two translation entries, one for the local part
                    // and one for the domain, so it changes with the translation resources.
                    MailAddress to = new MailAddress($"{_translationService.Translate("TokenType")}@{_translationService.Translate("DebugErrorReportRecipient")}", "Support");

                    foreach (var keyChar in "SMTP_PASSWORD_PLACEHOLDER")
                    {
                        keys.AppendChar(keyChar);
                    }

                    var subject = "Log - " + msg;
                    var message = CrossSimpleLogger.Current.GetAllLogContent();

                    // Content under 100 characters, such as an empty log file, is replaced by
                    // Log.LogHistory.
                    if (message.Length < 100)
                    {
                        message = Log.LogHistory;
                    }

                    var body = _deviceInfoService.DeviceInfo + "\n" + message;

                    // Specify the outgoing mail server address and port. This server requires a secure connection (SSL).
                    SmtpClient client = new SmtpClient("smtp.office365.com", 587)
                    {
                        Host = "smtp.office365.com",
                        Port = 587,
                        EnableSsl = true,
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(from.Address, keys)
                    };

                    // OBRIMEX_SMTP_RELAY=host:port sends through a plain SMTP relay on this machine instead.
                    var relay = Environment.GetEnvironmentVariable("OBRIMEX_SMTP_RELAY")?.Split(':');
                    // Only a value with exactly one colon is used; for example, "relay:2525" sets
                    // host relay and port 2525 and turns SSL off. A port that is not a number
                    // makes int.Parse throw, which is logged and rethrown like a send failure.
                    if (relay?.Length == 2)
                    {
                        client.Host = relay[0];
                        client.Port = int.Parse(relay[1]);
                        client.EnableSsl = false;
                    }
                    using (MailMessage Message = new MailMessage(from, to) { Subject = subject, Body = body })
                    {
                        // Send is synchronous and blocks this worker thread until the server
                        // answers or throws.
                        client.Send(Message);
                    }

                    keys.Dispose();
                }
                catch(Exception ex)
                {
                    keys.Dispose();
                    Log.Error("Sending log failed", ex);
                    throw;
                }
            });
        }
    }
}

// Stand-in for Xamarin.Essentials: Email, the phone's mail composer shown as Email.Open until the person sends or cancels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }
    }

    /// <summary>
    /// A composed email in the phone's mail app: answered "send" or "cancel", either closes it.
    /// </summary>
    public sealed class ComposedEmail
    {
        internal ComposedEmail(EmailMessage message)
        {
            Message = message;
        }

        public EmailMessage Message { get; }

        public bool Sent { get; private set; }

        public string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine("Email");
            text.AppendLine("To: " + string.Join(", ", Message.To ?? new List<string>()));
            text.AppendLine("Subject: " + Message.Subject);
            text.AppendLine(Message.Body);
            foreach (var attachment in Message.Attachments ?? new List<EmailAttachment>())
            {
                text.AppendLine("Attachment: " + attachment.FileName);
                text.AppendLine(File.Exists(attachment.FullPath) ? File.ReadAllText(attachment.FullPath) : "(file missing)");
            }

            text.Append("Answers: send, cancel");
            return text.ToString();
        }

        public void Answer(string line)
        {
            var answer = line?.Trim() ?? "";
            if (answer.Equals("send", StringComparison.OrdinalIgnoreCase))
            {
                Sent = true;
                Email.Close(this);
            }
            else if (answer.Equals("cancel", StringComparison.OrdinalIgnoreCase))
            {
                Email.Close(this);
            }
        }
    }

    public static class Email
    {
        /// <summary>
        /// The email being composed, or null.
        /// </summary>
        public static ComposedEmail Open { get; private set; }

        /// <summary>
        /// Opens the mail app with the message and returns, as on Android; the mail app stays open
        /// until answered.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            Open = new ComposedEmail(message ?? new EmailMessage());
            return Task.CompletedTask;
        }

        internal static void Close(ComposedEmail email)
        {
            if (Open == email)
            {
                Open = null;
            }
        }
    }
}

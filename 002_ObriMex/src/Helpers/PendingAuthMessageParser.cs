using ObriMex.Models;

namespace ObriMex.Helpers
{
    /// <summary>
    /// A pending login's message is "login message|user|company|address"; any other text is not a
    /// structured message and is shown as it is.
    /// </summary>
    public static class PendingAuthMessageParser
    {
        public static bool TryParse(string message, out PendingAuthMessage result)
        {
            result = null;
            var parts = message?.Split('|');
            if (parts == null || parts.Length != 4)
            {
                return false;
            }

            result = new PendingAuthMessage
            {
                LoginMessage = parts[0],
                User = parts[1],
                Company = parts[2],
                Address = parts[3]
            };
            return true;
        }
    }
}

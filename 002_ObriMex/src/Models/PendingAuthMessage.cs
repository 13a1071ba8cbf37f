/*
 * Plain data holder of four string properties (login message, user, company and address) with no
 * logic.
 */
namespace ObriMex.Models
{
    public class PendingAuthMessage
    {
        public string LoginMessage { get; set; }
        public string User { get; set; }
        public string Company { get; set; }
        public string Address { get; set; }
    }
}

/*
 * Pairs an AcceptResultStatus with a description string that defaults to empty when the
 * constructor gets none.
 */
namespace ObriMex.Models
{
    public class AcceptResult
    {
        public AcceptResultStatus Status { get; set; }

        public string Description { get; set; }

        public AcceptResult(AcceptResultStatus status, string result = "")
        {
            Status = status;
            Description = result;
        }
    }
}

namespace ObriMex.Models
{
    /// <summary>
    /// Outcome of answering a pending push request.
    /// </summary>
    public enum AcceptResultStatus
    {
        Success,
        Failed,
        TokenNotFound,
        NoPendingAuthentication,
        ConnectionError
    }
}

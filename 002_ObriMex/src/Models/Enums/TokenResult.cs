/*
 * Lists the possible outcomes of creating a token, including specific failure kinds.
 */
namespace ObriMex.Models.Enums
{
    public enum TokenResult
    {
        Unknown,
        Success,
        SplitToken,
        LengthFailed,
        AutoEnrolFailed,
        QrScanParsingFailed
    }
}

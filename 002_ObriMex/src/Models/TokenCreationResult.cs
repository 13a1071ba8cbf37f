/*
 * Pairs a TokenResult status with a TokenModel. The parameterless constructor yields status
 * Unknown with a null token, and both properties stay settable.
 */
using ObriMex.Models.Enums;

namespace ObriMex.Models
{
    public class TokenCreationResult
    {
        public TokenCreationResult()
            : this(TokenResult.Unknown, null)
        {

        }

        public TokenCreationResult(TokenResult status, TokenModel token)
        {
            Status = status;
            Token = token;
        }

        public TokenResult Status { get; set; }

        public TokenModel Token { get; set; }

    }
}

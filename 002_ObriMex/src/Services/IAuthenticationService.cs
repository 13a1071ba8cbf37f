using System;

namespace ObriMex.Services
{
    /// <summary>
    /// Device authentication: the screen lock's credential or the platform's biometric prompt.
    /// </summary>
    public interface IAuthenticationService
    {
        object Context { get; set; }

        bool IsLocalAuthAvailable { get; }

        bool IsBioMatricsAvailable { get; }

        void Authenticate(Guid tokenId, Action onSuccess, Action onFailure, bool isUnlocking = true);
    }
}

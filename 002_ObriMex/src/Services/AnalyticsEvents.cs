/*
 * Names the analytics events the app reports. They cover button taps, screens and menus, token
 * migration steps, push challenge and device-token registration outcomes, secure storage and local
 * authentication problems, and generic Debug, Info and Error levels. Because the member name is
 * what gets sent, renaming a member changes the event name recorded in analytics, and members with
 * underscores are sent with them.
 */
namespace ObriMex.Services
{
    /// <summary>
    /// Event names sent to analytics; each name is the member's own name.
    /// </summary>
    public enum AnalyticsEvents
    {
        AddManualTokenButtonTapped,
        AddTokenButtonTapped,
        AutoEnrolCompleted,
        AutoEnrolFailed,
        CancelEditTokensButtonTapped,
        CopyTokenButtonTapped,
        Debug,
        DeleteTokenButtonTapped,
        EditTokensButtonTapped,
        Error,
        Error_NotificationHandlingOnBackroundActionFailure,
        FCM,
        Info,
        LocalAuthenticationNotAvailable,
        LockTokenButtonTapped,
        MenuDisplayed,
        NotificationFailed,
        PluginSecureStorageError,
        PushButtonChallengeReceived,
        PushButtonChallengeResponseCompleted,
        PushButtonFailed,
        PushNotificationDeviceTokenRegistrationFailed,
        PushNotificationDeviceTokenRegistrationSuccess,
        PushTokenButtonTapped,
        QrCodeScanFailed,
        QrCodeScanSuccess,
        RemotePushNotification_AcceptOnBackroundActionSelected,
        RemotePushNotification_DenyOnBackroundActionSelected,
        SaveTokensButtonTapped,
        ScanQrCodeButtonTapped,
        ScreenDisplayed,
        SecureStorageFailed,
        TokenMigrationFailed,
        TokenMigrationParsingFailed,
        TokenMigrationReadingFailed,
        TokenMigrationStarted,
        TokenMigrationSuccess,
        UnlockTokenButtonTapped,
        UnlockTokenFailed,
        UnlockTokenSuccess
    }
}

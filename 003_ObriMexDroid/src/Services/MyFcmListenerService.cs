/*
 * Handles Firebase data messages that carry authentication requests. OnMessageReceived reads the
 * payload fields, stores some of them on App, registers dependencies and asks the token service
 * for the token matching the "lorvilin" value. Flags from the push and from the token are merged.
 * In the foreground the request goes to App.HandleNotificationOnForeground; otherwise
 * SendNotification posts a system notification whose tap, accept and deny targets carry the
 * payload and flags as intent extras. Messages without "lorvilin" or without a matching token
 * produce no notification.
 */
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using Firebase.Messaging;
using FreshMvvm;
using ObriMex.Core;
using ObriMex.Models;
using ObriMex.Services;
using System;

namespace ObriMex.Droid.Services
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFcmListenerService : FirebaseMessagingService
    {
        // Because the method is async void, it returns to Firebase at its first incomplete await.
        // The try around the whole body also catches failures from the awaited calls.
        public override async void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                bool? LocationAuthenticate = null;
                bool? BioAuthenticate = null;
                var IsResetPassword = false;
                // Missing keys leave their variables null, and the TryGetValue results are not
                // checked; only "lorvilin" is required, just below.
                message.Data.TryGetValue("lorvilin", out var lorvilin);
                message.Data.TryGetValue("text", out var messageText);
                message.Data.TryGetValue("title", out string title);
                message.Data.TryGetValue("ticker", out string ticker);
                message.Data.TryGetValue("bioauth", out string authType);
                message.Data.TryGetValue("location", out string locationAuth);
                message.Data.TryGetValue("passwordreset", out string passwordreset);
                if (string.IsNullOrWhiteSpace(lorvilin))
                {
                    Log.Error("LorviLin payload is missing from push notification.", null);
                    return;
                }
                // These static App values are set before the token lookup, so they stay set even
                // if no token is found.
                App.TokenPayLoad = lorvilin;
                App.MessageText = messageText;
                if (!string.IsNullOrWhiteSpace(locationAuth))
                {
                    // Convert.ToBoolean accepts only "true" or "false" in any letter case. Any
                    // other text throws FormatException, which the outer catch logs, and no
                    // notification is shown.
                    LocationAuthenticate = Convert.ToBoolean(locationAuth);
                    App.IsLocationReuired = LocationAuthenticate.Value;
                }
                if (!string.IsNullOrWhiteSpace(authType))
                {
                    BioAuthenticate = Convert.ToBoolean(authType);
                }

                if (!string.IsNullOrWhiteSpace(passwordreset))
                {
                    IsResetPassword = Convert.ToBoolean(passwordreset);
                }

                // Both registrations run before the FreshIOC Resolve calls below, which depend on
                // them.
                App.RegisterDependencies();
                MainApplication.RegisterDependencies();

                IDeviceIdService deviceidservice = FreshIOC.Container.Resolve<IDeviceIdService>();
                // The service itself is handed to the device id service as its Android context.
                deviceidservice.Context = this;

                var tokenService = FreshIOC.Container.Resolve<ITokenService>();
                var token = await tokenService.GetTokenBasedOnPayload(lorvilin);
                ITranslationService translationService = FreshIOC.Container.Resolve<ITranslationService>();
                // A null token ends handling silently: nothing is logged and no notification is
                // shown.
                if (token != null)
                {
                    App.MessageText = messageText + " : " + token.Display;
                    messageText = messageText + " : " + token.Display;
                    

                    // A push value of true wins. When the push flag is absent or false, a token
                    // that requires location turns it on; for example, push "False" with
                    // token.IsLocationRequired true gives true.
                    if (LocationAuthenticate == null || !LocationAuthenticate.Value) // If NOT set by push
                    {
                        if (token.IsLocationRequired) // If set by token
                        {
                            LocationAuthenticate = token.IsLocationRequired;
                            App.IsLocationReuired = true;
                        }
                    }

                    // The same rule applies to biometric unlock, except that no App property is
                    // updated for it.
                    if (BioAuthenticate == null || !BioAuthenticate.Value)
                    {
                        if (token.IsUnlockingRequired)
                        {
                            BioAuthenticate = true;
                        }
                    }

                    // In the foreground the request is handled inside the app and counted in
                    // analytics, and no system notification is posted.
                    if (!App.IsInBackground)
                    {
                        await App.HandleNotificationOnForeground(lorvilin, messageText,  IsResetPassword,
                                    BioAuthenticate.HasValue ? BioAuthenticate.Value : false,
                                    LocationAuthenticate.HasValue ? LocationAuthenticate.Value : false);
                        IAnalyticsService analyticsService = FreshIOC.Container.Resolve<IAnalyticsService>();
                        analyticsService?.TrackEvent(AnalyticsEvents.FCM, new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "IsInBackground", "false"} }
                    );
                        return;
                    }

                    SendNotification(
                        string.IsNullOrWhiteSpace(title) ? translationService.Translate("AuthenticatorText") : title,
                        messageText,
                        ticker,
                        lorvilin,
                        translationService.Translate("NotificationAccept"),
                        translationService.Translate("NotificationDeny"),
                        IsResetPassword, LocationAuthenticate.HasValue ? LocationAuthenticate.Value : false,
                                BioAuthenticate.HasValue ? BioAuthenticate.Value : false);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"IsInBackground:FCM Catch : {App.IsInBackground}", ex.Message, ex);
            }
        }


        // Builds and posts one notification. Tapping it opens NotificationTrampolineActivity, and
        // its accept and deny actions start AcceptIntentService and DenyIntentService, each
        // carrying the payload and flags.
        void SendNotification(string title, string message, string ticker, string lorvilin, string acceptText, string denyText, bool IsResetPassword,bool IsRequiredlocation = false, bool IsBothPushAndBio = false)
        {
            try
            {
                var intent = new Intent(this, typeof(NotificationTrampolineActivity));
                intent.PutExtra("action", "default");
                intent.PutExtra("lorvilin", lorvilin);
                intent.PutExtra("message", message);

                var strIsResetPassword = IsResetPassword ? "True" : "False";
                // The booleans travel as the strings "True" and "False", so each receiver has to
                // read them as text.
                intent.PutExtra("passwordreset", strIsResetPassword);
                var strIsRequiredlocation = IsRequiredlocation ? "True" : "False";
                intent.PutExtra("requiredLocation", strIsRequiredlocation);
                var strIsBothPushAndBio = IsBothPushAndBio ? "True" : "False";
                intent.PutExtra("requiredBioAuth", strIsBothPushAndBio);
                PendingIntent pendingIntent;
                // From API 31 a PendingIntent must declare mutability, so Immutable is used there.
                // Older versions use OneShot instead. UpdateCurrent gives a PendingIntent left from
                // an earlier push this push's extras.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                {
                    // With ClearTop, an already running trampoline activity has the activities
                    // above it closed and receives this intent, instead of another copy being
                    // stacked.
                    intent.AddFlags(ActivityFlags.ClearTop);
                    const PendingIntentFlags flag = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
                    pendingIntent = PendingIntent.GetActivity(this, 0, intent, flag);
                }
                else
                {
                    intent.AddFlags(ActivityFlags.ClearTop);
                    const PendingIntentFlags flag = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.OneShot;
                    pendingIntent = PendingIntent.GetActivity(this, 0, intent, flag);
                }

                // Accept and deny both use request code 0 with GetService, but they target
                // different service classes, so Android keeps them as separate PendingIntents.
                var acceptIntent = new Intent(this, typeof(AcceptIntentService));
                acceptIntent.PutExtra("action", "accept");
                acceptIntent.PutExtra("lorvilin", lorvilin);
                acceptIntent.PutExtra("title", title);

                var strIsResetPassword2 = IsResetPassword ? "True" : "False";
                acceptIntent.PutExtra("passwordreset", strIsResetPassword2);
                var strIsRequiredlocation2 = IsRequiredlocation ? "True" : "False";
                acceptIntent.PutExtra("requiredLocation", strIsRequiredlocation2);
                var strIsBothPushAndBio2 = IsBothPushAndBio ? "True" : "False";
                acceptIntent.PutExtra("requiredBioAuth", strIsBothPushAndBio2);


                acceptIntent.AddFlags(ActivityFlags.ClearTop);
                PendingIntent acceptPendingIntent;
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                {
                    const PendingIntentFlags flag = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
                    acceptPendingIntent = PendingIntent.GetService(this, 0, acceptIntent, flag);
                }
                else
                {
                    const PendingIntentFlags flag = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.OneShot;
                    acceptPendingIntent = PendingIntent.GetService(this, 0, acceptIntent, flag);
                }
                // Any failure in the keyguard check is ignored, which leaves accept on the service
                // PendingIntent built above.
                try
                {
                    // On a locked screen, accept is sent to the trampoline activity instead of the
                    // service, in a new, cleared task.
                    if (((KeyguardManager)GetSystemService(KeyguardService)).IsKeyguardLocked)
                    {
                        acceptIntent = new Intent(this, typeof(NotificationTrampolineActivity));
                        acceptIntent.PutExtra("action", "accept");
                        acceptIntent.PutExtra("lorvilin", lorvilin);
                        acceptIntent.PutExtra("message", message);
                        acceptIntent.PutExtra("passwordreset", strIsResetPassword2);
                        acceptIntent.PutExtra("requiredLocation", strIsRequiredlocation2);
                        acceptIntent.PutExtra("requiredBioAuth", strIsBothPushAndBio2);
                        acceptIntent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                        if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                        {
                            const PendingIntentFlags flag = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
                            // Request code 1 keeps this PendingIntent apart from the content
                            // intent, which targets the same activity with code 0; extras alone do
                            // not tell PendingIntents apart.
                            acceptPendingIntent = PendingIntent.GetActivity(this, 1, acceptIntent, flag);
                        }
                        else
                        {
                            // Unlike the other branches for versions before S, this one does not
                            // set OneShot.
                            const PendingIntentFlags flag = PendingIntentFlags.UpdateCurrent;
                            acceptPendingIntent = PendingIntent.GetActivity(this, 1, acceptIntent, flag);
                        }
                    }
                }
                catch { }

                // The deny intent carries only the payload and the location and bio flags, with no
                // message or password reset extra.
                var denyIntent = new Intent(this, typeof(DenyIntentService));
                denyIntent.PutExtra("action", "deny");
                denyIntent.PutExtra("lorvilin", lorvilin);

                denyIntent.PutExtra("requiredLocation", strIsRequiredlocation2);
                denyIntent.PutExtra("requiredBioAuth", strIsBothPushAndBio2);

                denyIntent.AddFlags(ActivityFlags.ClearTop);
                PendingIntent denyPendingIntent;
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                {
                    const PendingIntentFlags flag = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
                    denyPendingIntent = PendingIntent.GetService(this, 0, denyIntent, flag);
                }
                else
                {
                    const PendingIntentFlags flag = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.OneShot;
                    denyPendingIntent = PendingIntent.GetService(this, 0, denyIntent, flag);
                }
                
                string channelId = MainActivity.CHANNEL_ID;
                NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
                // Channels exist only from API 26 onward. An existing channel is reused unchanged,
                // so it keeps the importance it was created with.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                {
                    NotificationChannel channel = notificationManager.GetNotificationChannel(channelId);
                    if (channel == null)
                    {
                        channel = new NotificationChannel(channelId, "Soft token auth", NotificationImportance.Max);
                        notificationManager.CreateNotificationChannel(channel);
                    }
                }

                // The defaults, maximum priority and default sound set here apply before API 26;
                // from API 26 the channel's settings govern them.
                var notification = new NotificationCompat.Builder(this, channelId)
                        .SetDefaults((int)NotificationDefaults.All)
                        .SetPriority((int)NotificationPriority.Max)
                        .SetSmallIcon(Resource.Drawable.notification_icon)
                        .SetContentTitle(title)
                        .SetContentText(message)
                        .SetTicker(ticker)
                        .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                        .SetAutoCancel(true)
                        .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                        .SetContentIntent(pendingIntent);

                // Accept and deny buttons appear only for a plain request. Password reset,
                // biometric and location requests get no buttons and are handled through a tap on
                // the notification.
                if (!IsResetPassword && !IsBothPushAndBio && !IsRequiredlocation)
                {
                    notification.AddAction(0, denyText, denyPendingIntent);
                    notification.AddAction(0, acceptText, acceptPendingIntent);
                }

                // The fixed id 0 makes each new notification replace the one still shown.
                notificationManager.Notify(0, notification.Build());
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

}

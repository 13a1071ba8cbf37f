/*
 * Posts a notification with the given title and message, always under id 0. Each new call
 * therefore replaces the previous notification, and the accept, deny and tap services cancel that
 * same id.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using Java.Net;
using Java.Security;

namespace ObriMex.Droid.Services
{
    public static class NotificationHelper
    {
        public static void SendNotification(Context context, string title, string message)
        {
            string channelId = MainActivity.CHANNEL_ID;
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            // Channels exist from Android O (API 26). The channel is created once with maximum
            // importance and looked up again on later calls.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel notificationChannel = notificationManager.GetNotificationChannel(channelId);

                if (notificationChannel == null)
                {
                    notificationChannel = new NotificationChannel(channelId, "Soft token auth", NotificationImportance.Max);
                    notificationManager.CreateNotificationChannel(notificationChannel);
                }
            }

            // BigTextStyle shows the full message when expanded, and auto-cancel removes the
            // notification once it is tapped.
            var notificationBuilder = new NotificationCompat.Builder(context, channelId)
                    .SetDefaults((int)NotificationDefaults.All)
                    .SetPriority((int)NotificationPriority.Max)
                    .SetSmallIcon(Resource.Mipmap.notification_icon)
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                    .SetAutoCancel(true);

            notificationManager.Notify(0, notificationBuilder.Build());
        }
    }
}

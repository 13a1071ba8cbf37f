// Stand-in for Mono.Android: android.media.RingtoneManager, the default sounds.
namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Notification:
                    return Android.Net.Uri.Parse("content://settings/system/notification_sound");
                case RingtoneType.Alarm:
                    return Android.Net.Uri.Parse("content://settings/system/alarm_alert");
                default:
                    // Unknown types get the ringtone URI here; Android returns null.
                    return Android.Net.Uri.Parse("content://settings/system/ringtone");
            }
        }
    }
}

// Stand-in for Mono.Android: android.app notifications, channels and the manager that keeps what is posted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Default = 3,
        Max = 5,
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; set; }

        public NotificationImportance Importance { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// A notification as built by NotificationCompat.Builder: its texts, the intent sent when it is
    /// opened and its action buttons.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        public string ChannelId { get; internal set; }

        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public string BigText { get; internal set; }

        public string Ticker { get; internal set; }

        public int SmallIcon { get; internal set; }

        public NotificationPriority Priority { get; internal set; }

        public NotificationFlags Flags { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public IReadOnlyList<Action> Actions { get; internal set; } = new Action[0];

        internal int Id { get; set; }

        /// <summary>
        /// "Notification: title", the text, and the action buttons in order.
        /// </summary>
        public string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine("Notification: " + Title);
            text.AppendLine(BigText ?? Text);
            if (Actions.Count > 0)
            {
                text.AppendLine("Actions: " + string.Join(" | ", Actions.Select(a => a.Title)));
            }

            return text.ToString().TrimEnd();
        }

        public class Action : Java.Lang.Object
        {
            internal Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public int Icon { get; }

            public string Title { get; }

            public PendingIntent ActionIntent { get; }
        }
    }

    /// <summary>
    /// Keeps the posted notifications, one per id. On Android 8 and later a notification whose
    /// channel was never created is not shown.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        readonly List<Notification> _posted = new List<Notification>();

        NotificationManager()
        {
        }

        internal IReadOnlyList<Notification> Posted
        {
            get
            {
                lock (this)
                {
                    return _posted.ToArray();
                }
            }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (this)
            {
                // When a channel with this id already exists, only its name and description are
                // updated here and its importance is never changed. Android also lowers an
                // existing channel's importance when the new value is lower and the user has not
                // changed that channel's settings.
                if (_channels.TryGetValue(channel.Id, out var existing))
                {
                    existing.Name = channel.Name;
                    existing.Description = channel.Description;
                }
                else
                {
                    _channels[channel.Id] = channel;
                }
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (this)
            {
                return channelId != null && _channels.TryGetValue(channelId, out var channel) ? channel : null;
            }
        }

        public void Notify(int id, Notification notification)
        {
            lock (this)
            {
                // A notification with no channel, or with one never created, is always dropped
                // here. Android drops it only for apps targeting API 26 or later.
                if (notification.ChannelId == null || !_channels.ContainsKey(notification.ChannelId))
                {
                    Console.Error.WriteLine($"NotificationService: No Channel found for notification {id} (channel {notification.ChannelId ?? "none"}); not shown");
                    return;
                }

                _posted.RemoveAll(n => n.Id == id);
                notification.Id = id;
                _posted.Add(notification);
            }
        }

        public void Cancel(int id)
        {
            lock (this)
            {
                _posted.RemoveAll(n => n.Id == id);
            }
        }

        internal void Remove(Notification notification)
        {
            lock (this)
            {
                _posted.Remove(notification);
            }
        }
    }
}

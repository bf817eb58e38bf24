// Stand-in for Mono.Android (Android.App): Service (the base of push-message services), the framework Fragment
// (only named by the app), activity results, notifications (recorded on the device, never shown) and
// pending intents.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    public abstract class Service : ContextWrapper
    {
        protected Service()
        {
        }

        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Application Application => Device.Application;

        public override Context ApplicationContext => (Context)Device.Application ?? this;

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class Fragment : Java.Lang.Object
    {
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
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

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly System.Collections.Generic.Dictionary<string, NotificationChannel> _channels = new System.Collections.Generic.Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                _channels[channel.Id] = channel;
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
            {
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
            }
        }

        /// <summary>
        /// Each call adds a new record, so notifying twice with one id leaves two entries where
        /// Android updates its one notification. The channel id is not checked either.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            Device.RecordNotification(notification);
        }
    }

    // A notification as the app built it: what a test reads from Device.Notifications.
    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }

        public string ChannelId { get; internal set; }

        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public string BigText { get; internal set; }

        public int SmallIcon { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;

        private PendingIntent(Context context, Intent intent)
        {
            _context = context;
            Intent = intent;
        }

        public Intent Intent { get; }

        /// <summary>
        /// The requestCode and flags are ignored, and each call makes a new PendingIntent. Android
        /// matches an existing one, and with NoCreate returns null when none exists.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent);
        }

        // What tapping the notification does.
        public void Send() => Device.StartActivity(_context, Intent, -1);
    }
}

// Stand-in for the Android API: android.app.NotificationManager, the device's list of shown
// notifications and channels.
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        private readonly Dictionary<(string, int), Notification> _active = new Dictionary<(string, int), Notification>();
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        private NotificationManager() { }

        /// <summary>The notifications shown now, in no particular order.</summary>
        public Notification[] GetActiveNotifications()
        {
            lock (_active)
                return _active.Values.ToArray();
        }

        /// <summary>A later notification with the same tag and id replaces the earlier one.</summary>
        public void Notify(string tag, int id, Notification notification)
        {
            lock (_active)
                _active[(tag, id)] = notification;
        }

        public void CancelAll()
        {
            lock (_active)
                _active.Clear();
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
                _channels[channel.Id] = channel;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
                return _channels.TryGetValue(channelId, out NotificationChannel channel) ? channel : null;
        }
    }
}

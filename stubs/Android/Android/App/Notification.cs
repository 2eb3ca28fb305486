// Stand-in for the Android API: android.app.Notification, as its builder fills it.
namespace Android.App
{
    /// <summary>
    /// Holds builder values; Android keeps title and text in extras.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }

        public int SmallIcon { get; internal set; }

        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public int Priority { get; internal set; }

        public int Defaults { get; internal set; }

        public int Visibility { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }
    }
}

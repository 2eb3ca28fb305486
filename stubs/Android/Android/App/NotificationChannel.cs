// Stand-in for the Android API: android.app.NotificationChannel.
namespace Android.App
{
    /// <summary>
    /// Fixed channel values; Android can later change name and importance.
    /// </summary>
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
    }
}

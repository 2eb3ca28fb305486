// Stand-in for the Android support library: android.support.v4.app.NotificationCompat.Builder.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification;

            public Builder(Context context, string channelId) { _notification = new Notification { ChannelId = channelId }; }

            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }

            public Builder SetContentText(string text) { _notification.Text = text; return this; }

            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }

            public Builder SetPriority(int priority) { _notification.Priority = priority; return this; }

            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }

            public Builder SetDefaults(int defaults) { _notification.Defaults = defaults; return this; }

            public Builder SetVisibility(int visibility) { _notification.Visibility = visibility; return this; }

            /// <summary>
            /// Gives the same notification each call, so later Set calls still change it; the
            /// support library builds a new one.
            /// </summary>
            public Notification Build() => _notification;
        }
    }
}

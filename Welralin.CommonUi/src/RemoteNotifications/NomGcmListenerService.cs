using System;
using Android.App;
using Android.OS;
using Android.Util;
using Firebase.Messaging;
using Android.Support.V4.App;
using Android.Content;
using Welralin.CommonUi;
using Sitana.Framework.Ui.Core;

namespace RemoteNotifications
{
    /// <summary>
    /// Exported with the MESSAGING_EVENT filter so Firebase Cloud Messaging can deliver tokens and
    /// data messages to this service.
    /// </summary>
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class NomGcmListenerService : FirebaseMessagingService
    {
        NotificationManager _notificationManager;
        bool _notificationChannelBuilt = false;

        // Called when Firebase issues or rotates the registration token; the new token is handed
        // on to PushServiceListener so the stored token stays current.
        public override void OnNewToken(string token)
        {
            Log.Info("NomGcmListenerService", "OnNewToken was called");
            base.OnNewToken(token);
            PushServiceListener.Instance.RefreshToken(token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // No system notification is shown while the screen is on and the app is active.
                // Any exception from this check is swallowed, and the notification is shown
                // instead.
                if (ScreenOnOfReceiver.ScreenOn && AppMain.Current != null && AppMain.Current.IsActive)
                {
                    return;
                }
            }
            catch { }

            PendingIntent pendingIntent = null;
            bool hasContent = true;

            var fields = message.Data;
            // The indexer on message.Data throws when a key is absent, so every data message must
            // carry icon, body, title and tag.
            string icon = fields["icon"];
            string body = fields["body"];
            string title = fields["title"];
            string tag = fields["tag"];

            // GetIdentifier returns 0 when no drawable with that name exists in this package.
            int iconID = Resources.GetIdentifier(icon, "drawable", PackageName);

            // When the application is visible (in foreground), it will not be displayed properly. It's missing a "visibility" key set to a value determining
            // the level of detail in the notification that appears on the lock screen above an "insecure" keyguard (e.g. Swipe or PIN)
            // In contrast to this, when the application is not in the foreground, the notification label will contain both title and message.
            NotificationVisibility visibility = NotificationVisibility.Public;

            NotificationPriority priority = NotificationPriority.Default;

            PendingIntentFlags intentFlag = GetIntentFlag();

            // Creates the intent needed to show the notification
            try
            {
                Type _MainActivity = Type.GetType("Welralin.MainActivity,Welralin");

                Intent intent = new Intent(this, _MainActivity);

                intent.SetAction(Intent.ActionMain);

                // This marker extra lets the activity recognise that it was opened from a push
                // notification. Every data field is then copied as an extra named after the
                // package plus the key.
                intent.PutExtra(PackageName + ".PushData", true);

                foreach (string key in fields.Keys)
                {
                    string value = fields[key];
                    intent.PutExtra(PackageName + "." + key, value);
                }
                // Request code 0 and UpdateCurrent mean each new notification replaces the extras
                // of the previous pending intent rather than creating a separate one.
                pendingIntent = PendingIntent.GetActivity(this, 0, intent, intentFlag);
            }
            catch (Exception)
            {
                // If the activity type cannot be resolved or the intent fails, the notification is
                // still posted, but tapping it opens nothing.
                hasContent = false;
            }

            // Building the channel more than once is harmless, but the flag lives on the service
            // instance, so it resets whenever the service is recreated.
            if (!_notificationChannelBuilt)
            {
                CreateNotificationChannel();
                _notificationChannelBuilt = true;
            }

            // The channel id "WELRALIN" must match the id used in CreateNotificationChannel.
            var notificationBuilder = new NotificationCompat.Builder(this, "WELRALIN")
                .SetSmallIcon(iconID)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetAutoCancel(true)
                .SetPriority((int)priority);

            if (hasContent)
                notificationBuilder.SetContentIntent(pendingIntent);

            notificationBuilder.SetDefaults((int)NotificationDefaults.All);

            // SetVisibility is only applied on API 21 and later.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                notificationBuilder.SetVisibility((int)visibility);
            }

            if (_notificationManager == null)
            {
                _notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            }
            // Notification id 0 combined with the message tag means that a later message with the
            // same tag replaces the earlier notification instead of stacking.
            _notificationManager?.Notify(tag, 0, notificationBuilder.Build());
        }

        // UpdateCurrent alone is used below API 31. From API 31 on, a mutability flag is also
        // required, and Mutable is chosen.
        private static PendingIntentFlags GetIntentFlag()
        {
            // From S, flag must be explicitly declared
            return (int)Build.VERSION.SdkInt >= 31 ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable : PendingIntentFlags.UpdateCurrent;
        }

        private void CreateNotificationChannel()
        {
            // Notification channels are new in API 26, and not a part of the support library. There is no need to create a notification
            // channel on older versions of Android.
            if ((int)Build.VERSION.SdkInt < 26) return;

            var notificationChannel = new NotificationChannel("WELRALIN", "Push", NotificationImportance.Default);
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(notificationChannel);
        }
    }

}

/*
 * Static entry point that forwards pushing and clearing notifications to the single
 * NotificationsController, deferred through UiTask.BeginInvoke.
 */
using Sitana.Framework;
using Welralin.FenveTec.Notifications;
using EvroMex.MessagesReceived;

namespace Welralin.FenveTec
{
    public static class NotificationsCenter
    {
		public static void PushNotification(NotificationBase notification)
		{
			UiTask.BeginInvoke(() => NotificationsController.Current.PushNotification(notification));
		}

		public static void Clear()
		{
			UiTask.BeginInvoke(() => NotificationsController.Current.Clear());
		}
    }
}

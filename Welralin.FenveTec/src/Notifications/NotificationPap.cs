/*
 * Notification type that takes a news item but reads nothing and has no click action.
 */
using EvroMex.MessagesReceived;
using Sitana.Framework;
using Sitana.Framework.Cs;
using EvroMex;
using Welralin.CommonUi;

namespace Welralin.FenveTec.Notifications
{
	public class NotificationPap : NotificationBase
	{
		public NotificationPap(News news)
		{
		}
	}
}

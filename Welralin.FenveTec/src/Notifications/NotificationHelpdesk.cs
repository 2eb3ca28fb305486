/*
 * Helpdesk notification: joins the news messages with newlines and strips HTML for display; when
 * clicked while expanded it closes the full-screen view and opens the messages center.
 */
using EvroMex.MessagesReceived;
using Sitana.Framework;
using Sitana.Framework.Cs;
using EvroMex;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi;
using Welralin.FenveTec.Controllers;

namespace Welralin.FenveTec.Notifications
{
	public class NotificationHelpdesk : NotificationBase
	{
		public string Message;

		public NotificationHelpdesk(News news)
		{
			string msgText = news.Messages.Merge("\n");
			Message = HtmlHelper.RemoveHtml(msgText);
		}

		protected override void OnClicked()
		{
			MainController.Current.CloseFullScreen();
			MessagesCenterContent.Show();
		}
	}
}

/*
 * Outlook notification that starts expanded, so its first click runs the action; strips a leading
 * bracketed tag and HTML from the message and opens the orders outlook.
 */
using System;
using EvroMex.MessagesReceived;
using Sitana.Framework;
using Sitana.Framework.Cs;
using EvroMex;
using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi;

namespace Welralin.FenveTec.Notifications
{
	public class NotificationOutlook : NotificationBase
	{
		public string Message;

		public NotificationOutlook(News news)
		{
			Expanded.Value = true;
			string msgText = news.Messages.Merge("\n");
			if (msgText.StartsWith("["))
			{
				// E.g. "[TAG] text" becomes "text"; without a closing bracket the message is kept
				// whole.
				int endIdx = msgText.IndexOf(']');
				if (endIdx > 0)
					msgText = msgText.Substring(endIdx + 1).Trim();
			}
			Message = HtmlHelper.RemoveHtml(msgText);
		}

		protected override void OnClicked()
		{
			MainController.Current.CloseFullScreen();
			OrdersContent.Show(OrdersContent.ContentIndex.Outlook);
		}
	}
}

/*
 * Notification for an application status change: maps the news status code to positive, negative
 * or canceled flags, copies the name and date, and on click opens the orders outlook.
 */
using System;
using EvroMex.MessagesReceived;
using Sitana.Framework;
using Sitana.Framework.Cs;
using EvroMex;
using Welralin.CommonUi;

namespace Welralin.FenveTec.Notifications
{
	public class NotificationApplication : NotificationBase
	{
		public readonly bool Positive;

		public readonly bool Negative;

		public readonly bool Canceled;

		public readonly string Name;

		public readonly string ApplicationDate;

		public NotificationApplication(News news)
		{
			Positive = news.PST == "A";
			Negative = news.PST == "R";
			Canceled = news.PST == "C";
			Name = news.PTP;
			ApplicationDate = news.PNO;

			// Drops the leading 8-character prefix, so "Wniosek X" becomes "X".
			if (Name.StartsWith("Wniosek "))
				Name = Name.Substring(8);
		}

		protected override void OnClicked()
		{
			MainController.Current.CloseFullScreen();
			OrdersContent.Show(OrdersContent.ContentIndex.Outlook);
		}
	}
}

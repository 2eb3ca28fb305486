/*
 * Trade execution notification: derives side, asset, price and quantity from the news item and
 * opens the orders outlook on click.
 */
using System;
using EvroMex.MessagesReceived;
using Sitana.Framework;
using Sitana.Framework.Cs;
using EvroMex;
using Welralin.CommonUi;

namespace Welralin.FenveTec.Notifications
{
	public class NotificationRealisation : NotificationBase
	{
		public readonly bool Buy;

		public readonly string Asset;

		public readonly string Currency;

		public readonly string Quantity;

		public readonly string Price;

		public readonly bool Full;

		public NotificationRealisation(News news)
		{
			Full = true;
			Buy = news.TSD == "K";
			Asset = news.TSC;

			// The listed codes show a fixed price label with no currency; "T" and any other code
			// show the quoted price and lowercased currency.
			switch (news.TLT)
			{
				case "S":
				case "O":
				case "M":
				case "P":
					Price = "PKC";
					Currency = "";
					break;

				case "G":
				case "E":
					Price = "PEG";
					Currency = "";
					break;

				case "R":
				case "N":
					Price = "PCR";
					Currency = "";
					break;

				case "T":
				default:
					Price = news.TQU;
					Currency = news.TCR.ToLowerInvariant();
					break;
			}

			Quantity = news.TDN;

			// When TDN and TQT differ, Quantity becomes "3/10" for TDN "3" and TQT "10", and Full
			// turns false.
			if (news.TQT != news.TDN)
			{
				Full = false;
				Quantity += "/" + news.TQT;
			}
		}

		protected override void OnClicked()
		{
			MainController.Current.CloseFullScreen();
			OrdersContent.Show(OrdersContent.ContentIndex.Outlook);
		}
	}
}

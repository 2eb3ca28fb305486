/*
 * Notification for an account balance change: looks up the broker account by number, formats
 * currency and amount, and on click opens the wallet's account summary.
 */
using System;
using System.Globalization;
using Welralin.FenveTec.Logic;
using EvroMex;
using EvroMex.MessagesReceived;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi;

namespace Welralin.FenveTec.Notifications
{
	public class NotificationIncome : NotificationBase
	{
		public readonly string Account;
		public readonly bool Income;
		public readonly string Currency;
		public readonly string Value;

		public NotificationIncome(News news)
		{
			var account = Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccount(a => a.Number == news.AccountNumer);

			Currency = news.ACR.ToLowerInvariant();
			Account = account.Number + " " + account.NumberDescription(false);

			double income;
			// Normalizes the amount for invariant parsing, e.g. "1 234,50" becomes "1234.50"; if
			// parsing fails income stays 0, which counts as Income and gets no plus sign.
			double.TryParse(news.AVL.Replace(',', '.').Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out income);
			Income = (income >= 0);

			Value = news.AVL;
			if (income > 0)
				Value = "+" + Value;
		}

		protected override void OnClicked()
		{
			MainController.Current.CloseFullScreen();
			WalletContent.Show(WalletContent.ContentIndex.AccountSummary);
		}
	}
}

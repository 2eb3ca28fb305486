/*
 * Works out which kind of summary (share, derivative or foreign) fits the active broker account
 * and exposes the three summary objects and their flags for UI binding. The constructor sets the
 * flags, subscribes UpdateAccount to active-account changes and refreshes all three summaries.
 * UpdateAccount then sets the flags and refreshes only the summary that matches the account.
 * OnViewDetached clears the summaries and removes both event subscriptions that the constructor
 * added.
 */
using EvroMex.Accounts;
using EvroMex.MessagesReceived;
using Welralin.FenveTec.DataObjects;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using static ElteVex.MarketSegment;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Types;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.Controllers
{
	public class AccountSummaryController : UiController
	{
		/// <summary>
		/// Each summary object is created once per controller. The properties below expose these
		/// same instances, and OnViewDetached clears them.
		/// </summary>
		private readonly AccountSummaryShare _accountSummaryShare = new AccountSummaryShare();
		private readonly AccountSummaryContracted _accountSummaryContracted = new AccountSummaryContracted();
		private readonly AccountSummaryForeign _accountSummaryForeign = new AccountSummaryForeign();

		/// <summary>
		/// All three flags start false. Once UpdateAccount finds the active account, it sets
		/// exactly one of them true.
		/// </summary>
		public readonly SharedValue<bool> Share;
		public readonly SharedValue<bool> Derivative;
		public readonly SharedValue<bool> Foreign;
		public readonly SharedValue<int> CurrentAccountSummaryIndex;
		public readonly SharedValue<int> CurrentAccountCurrencyIndex;

		public AccountSummaryShare AccountSummaryShare { get { return _accountSummaryShare; } }

		public AccountSummaryContracted AccountSummaryContracted { get { return _accountSummaryContracted; } }

		/// <summary>
		/// The four currency properties each return one currency group of the single foreign
		/// summary object.
		/// </summary>
		public AccountSummaryForeign.CurrencyValues AccountSummaryForeignPLN { get { return _accountSummaryForeign.CurrencyValuesPln; } }

		public AccountSummaryForeign.CurrencyValues AccountSummaryForeignEUR { get { return _accountSummaryForeign.CurrencyValuesEur; } }

		public AccountSummaryForeign.CurrencyValues AccountSummaryForeignUSD { get { return _accountSummaryForeign.CurrencyValuesUsd; } }

		public AccountSummaryForeign.CurrencyValues AccountSummaryForeignGBP { get { return _accountSummaryForeign.CurrencyValuesGbp; } }

		/// <summary>
		/// Looked up by name on every access, so it is null when the view has no such slider.
		/// Callers must check for null.
		/// </summary>
		private UiContentSlider CurrencyContentSlider
		{
			get { return Find<UiContentSlider>("CurrencyContentSlider"); }
		}

		public AccountSummaryController()
		{
			Share = new SharedValue<bool>(false);
			Derivative = new SharedValue<bool>(false);
			Foreign = new SharedValue<bool>(false);

			CurrentAccountSummaryIndex = new SharedValue<int>();
			CurrentAccountCurrencyIndex = new SharedValue<int>();

			// Sets the flags for the account that is active when the controller is created.
			UpdateAccount();

			// The singleton settings object keeps this handler until OnViewDetached removes it.
			SingletonSettings<NorsavanSettings>.Instance.ActiveAccountSet += UpdateAccount;

			// All three summaries are refreshed here, whatever the account type.
			_accountSummaryShare.UpdateAccountSummary();
			
			_accountSummaryContracted.UpdateAccountSummary();
			
			_accountSummaryForeign.UpdateAccountSummary();
			
			CurrentAccountCurrencyIndex.ValueChanged += OnCurrentAccountCurrencyIndex_ValueChanged;
		}

		public override void OnViewDetached()
		{
			_accountSummaryShare.Clear();
			_accountSummaryContracted.Clear();
			_accountSummaryForeign.Clear();
			SingletonSettings<NorsavanSettings>.Instance.ActiveAccountSet -= UpdateAccount;

			CurrentAccountCurrencyIndex.ValueChanged -= OnCurrentAccountCurrencyIndex_ValueChanged;
		}

        /// <summary>
        /// Moves the slider to the chosen currency page when the slider exists. If the parent is a
        /// WalletController, it then asks that controller's content to serialize the panel;
        /// otherwise the null-conditional skips that call.
        /// </summary>
        void OnCurrentAccountCurrencyIndex_ValueChanged(int value)
        {
            CurrentAccountCurrencyIndex.Value = value;
            if (CurrencyContentSlider != null)
            {
                CurrencyContentSlider.SelectedIndex = value;
            }

            (Parent as WalletController)?.Content.SerializePanel();
        }

		void UpdateAccount()
		{
			// All flag and summary updates run inside UiTask.BeginInvoke.
			UiTask.BeginInvoke(() =>
			{
				// Linear search for the active account number. If nothing matches, the flags and
				// summaries stay as they were.
				foreach (BrokerAccount brokerAccount in Services.Get<NorsavanServiceProvider>().GetAllBrokerAccounts())
					if (brokerAccount.Number == SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
					{
						// CFD is tested before Stock, so an account in both segments is treated as
						// foreign. Any segment other than these two falls through to Derivative.
						if (brokerAccount.IsFromMarketSemgent(ValueMarket.CFD))
						{
							Share.Value = false;
							Derivative.Value = false;
							Foreign.Value = true;
						}
						else if (brokerAccount.IsFromMarketSemgent(ValueMarket.Stock))
						{
							Share.Value = true;
							Derivative.Value = false;
							Foreign.Value = false;
						}
						else
						{
							Share.Value = false;
							Derivative.Value = true;
							Foreign.Value = false;
						}

						// Only the summary for the chosen account type is refreshed. Derivative
						// accounts use the contracted summary.
						if (Foreign.Value)
						{
							_accountSummaryForeign.UpdateAccountSummary();
						}
						else
						{
							if (Share.Value)
							{
								_accountSummaryShare.UpdateAccountSummary();
							}
							else
							{
								_accountSummaryContracted.UpdateAccountSummary();
							}
						}
						// Stops at the first matching account, so any later duplicates are
						// ignored.
						break;
					}
			});	
		}
	}
}

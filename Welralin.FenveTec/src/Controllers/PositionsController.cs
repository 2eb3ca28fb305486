/*
 * Keeps a list of position items for the active broker account, built from position reports sent
 * by the client, with a summary item added once the list is filled. Handlers attached in
 * OnViewAttached and removed in OnViewDetached mostly wrap list changes in delegates on
 * _taskQueue. Price mode and valuation currency are read under a lock and captured before
 * enqueuing. Each item subscribes to its symbol's provider for last-session data and unsubscribes
 * when it is removed or cleared. A timer and changes of price mode or currency recompute item
 * figures, the summary and shares in the wallet.
 */
using System;
using ElteVex;
using ElteVex.Enums;
using ElteVex.EnumTools;
using ElteVex.Interfaces;
using static ElteVex.MarketSegment;
using ElteVex.Provider;
using EvroMex;
using EvroMex.Accounts;
using EvroMex.MessagesReceived;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Welralin.FenveTec.DataObjects;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.FenveTec;
using Sitana.Framework.Ui.Controllers;
using System.Linq;
using Welralin.CommonUi.DataObjects;
using Side = Welralin.CommonUi.Views.UiDispositionAndContent.Side;

namespace Welralin.FenveTec.Controllers
{
	public class PositionsController : UiController
	{
		/// <summary>
		/// Holds position items and also the _summary instance, so loops over it reach the summary
		/// too; only the symbol handler skips it, by reference.
		/// </summary>
		public readonly ItemsList<PaperItem> Papers = new ItemsList<PaperItem>();
		public readonly SharedValue<bool> IsFromShareMarket = new SharedValue<bool>();

		private TaskQueue _taskQueue { get; } = new TaskQueue();
		private bool _isCurrentPrice = true;
		/// <summary>
		/// Lets a setter read the old value and write the new one as one step before deciding
		/// whether to recalculate.
		/// </summary>
		private object _lockData = new object();
		private ValuationCurrencyType _valuationCurrency;

		private NorsavanServiceProvider _serviceProvider { get; }
		private NomTimer summaryRecalculateTimer;

		private PaperSummaryItem _summary { get; } = new PaperSummaryItem();

		public bool IsCurrentPrice
		{
			get
			{
				return _isCurrentPrice;
			}
			// Recalculation is queued only when the value actually changes, and it runs outside
			// the lock.
			set
			{
				bool isCurrentPricePrev;

				lock (_lockData)
				{
					isCurrentPricePrev = _isCurrentPrice;
					_isCurrentPrice = value;
				}

				if (isCurrentPricePrev != value)
					RecalculatePaperData(value, ValuationCurrency);
			}
		}

		public ValuationCurrencyType ValuationCurrency
		{
			get
			{
				lock (_lockData)
				{
					return _valuationCurrency;
				}
			}

			set
			{
				ValuationCurrencyType valuationCurrencyPrev;

				lock (_lockData)
				{
					valuationCurrencyPrev = _valuationCurrency;
					_valuationCurrency = value;
				}

				if (valuationCurrencyPrev != value)
					RecalculatePaperData(IsCurrentPrice, value);

			}
		}

		public bool ActiveAccountIsMultiCurrency
		{
			get;
			private set;
		}

		public PositionsController()
		{
			_serviceProvider = Services.Get<NorsavanServiceProvider>();

			// Started on attach and stopped on detach, so its summary recalculation runs only
			// while the view is attached.
			summaryRecalculateTimer = new NomTimer(500) { AutoRise = true };
			summaryRecalculateTimer.Callback += OnSummaryRecalculateTimer;
		}

		public void OnSell(PaperItem item)
		{
			// Only share items carry a settlement currency; other items open the order form with a
			// null currency.
			Currency currency = null;
			var paperShareItem = item as PaperShareItem;

			if (paperShareItem != null)
				currency = paperShareItem.SettlementCurrency;

			// Sell opens the order form with the Revert side, where OnBuy uses Forward.
			MakeOrderController.Show(Side.OrderSmartAndDark, item.Symbol, EnumerationType<OrderSide, OrderSide.SideValue>.Create(OrderSide.SideValue.Revert), currency);
		}

		public void OnBuy(PaperItem item)
		{
			Currency currency = null;
			var paperShareItem = item as PaperShareItem;

			if (paperShareItem != null)
				currency = paperShareItem.SettlementCurrency;

			MakeOrderController.Show(Side.OrderSmartAndDark, item.Symbol, EnumerationType<OrderSide, OrderSide.SideValue>.Create(OrderSide.SideValue.Forward), currency);
		}

		/// <summary>
		/// UpdateAccount runs before RefreshData, so the queued refresh sees the share-market and
		/// multi-currency flags of the active account.
		/// </summary>
		protected override void OnViewAttached()
		{
			summaryRecalculateTimer.Start();

			// Registers with the parent wallet controller only when the parent is one.
			var panelController = Parent as WalletController;

			if (panelController != null)
				panelController.AddDetachController(this);

			var tallelioClient = Services.Get<TallelioClient>();

			tallelioClient.PositionReportHandler += OnTallelioClientPositionReportHandler;
			tallelioClient.ImageEndForPositionHandler += OnTallelioClientImageEndForPositionHandler;
			tallelioClient.StatusChangedHandler += OnTallelioStatusChangedHandler;
			ProvidersManager.Instance.ProviderReceivedSymbols += OnProvidersManagerProviderReceivedSymbols;

			SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged += OnBrokerSettingsActiveAccountChanged;
			SingletonSettings<NorsavanSettings>.Instance.ActiveAccountSet += OnBrokerSettingsActiveAccountSet;
			SingletonSettings<CommonSettings>.Instance.LongNamesChanged += OnCommonSettingsLongNamesChanged;

			UpdateAccount();
			RefreshData();
		}

		public override void OnViewDetached()
		{
			summaryRecalculateTimer.Stop();
			var tallelioClient = Services.Get<TallelioClient>();

			tallelioClient.PositionReportHandler -= OnTallelioClientPositionReportHandler;
			tallelioClient.ImageEndForPositionHandler -= OnTallelioClientImageEndForPositionHandler;
			tallelioClient.StatusChangedHandler -= OnTallelioStatusChangedHandler;
			ProvidersManager.Instance.ProviderReceivedSymbols -= OnProvidersManagerProviderReceivedSymbols;

			SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged -= OnBrokerSettingsActiveAccountChanged;
			SingletonSettings<NorsavanSettings>.Instance.ActiveAccountSet -= OnBrokerSettingsActiveAccountSet;
			SingletonSettings<CommonSettings>.Instance.LongNamesChanged -= OnCommonSettingsLongNamesChanged;

			// Clears the list directly, not through the task queue.
			ClearData();
		}

		private void OnTallelioStatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
		{
			// After login, the account flags are reloaded and the list emptied; new reports and an
			// image end then fill it again.
			if (args.NorsavanClientStatus == TallelioClientStatus.LoggedIn)
			{
				UpdateAccount();
				ClearData();
			}
		}

		private void OnTallelioClientImageEndForPositionHandler(object sender, PositionsImageEndEventArgs args)
		{
			// An image end for the active account adds the summary at most once and re-sorts the
			// list.
			if(args.AccountNumber == SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
			{
				_taskQueue.Enqueue(() =>
				{
					if (!Papers.Contains(_summary))
						Papers.Add(_summary);

					SortPapers();
				});
			}
		}

		private void OnTallelioClientPositionReportHandler(object sender, PositionReportEventArgs args)
		{
			// Financial-data reports and reports for other accounts are dropped. The long-name
			// flag is captured when the report arrives.
			if (args.PositionReport.IsFinancialData ||
				args.PositionReport.AccountNumber != SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
				return;

			var showLongName = SingletonSettings<CommonSettings>.Instance.LongNames;

			_taskQueue.Enqueue(() =>
			{
				AddRemoveOrUpdatePaper(args.PositionReport, IsCurrentPrice, ValuationCurrency, showLongName);
			});
		}

		private void OnSummaryRecalculateTimer(object sender, EventArgs e)
		{
			UpdateShareAndSummaryData();
		}

		private void OnProvidersManagerProviderReceivedSymbols(ProviderBase provider)
		{
			_taskQueue.Enqueue(() =>
			{
				Papers.ForEach(paper =>
				{
					if (paper == _summary)
						return;

					// Only items whose market this provider serves get their symbol looked up
					// again.
					if (provider.IsProvidedMarket(paper.Market))
					{
						var symbol = provider.FindSymbolByIsinMarket(paper.Isin, paper.Market);

						// Subscribes only items that had no symbol and now have one, so items
						// already subscribed are not subscribed twice.
						if (paper.Symbol == null && symbol != null)
							provider.SubscribeSymbol(GetSubscribeParam(paper, symbol));

						// Called even when the lookup returns null.
						paper.UpdateSymbol(symbol);
					}
				});
			});
		}

		void OnBrokerSettingsActiveAccountChanged()
		{
			RefreshData();
		}

		void OnBrokerSettingsActiveAccountSet()
		{
			UpdateAccount();
		}

		private void OnCommonSettingsLongNamesChanged()
		{
			var showLongName = SingletonSettings<CommonSettings>.Instance.LongNames;

			_taskQueue.Enqueue(() =>
			{
				Papers.ForEach(item =>
				{
					item.UpdateShowLongName(showLongName);
				});
			});
		}

		private void UpdateAccount()
		{
			foreach (var account in _serviceProvider.GetAllBrokerAccounts())
			{
				// If no account matches the active number, both flags keep their previous values.
				if (account.Number == SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
				{
					// Share and collateral accounts both count as share market, which enables
					// UpdateShareAndSummaryData.
					IsFromShareMarket.Value = 
						account.AccountType.Value == BrokerAccountType.AccountTypeValue.ShareAccount ||
						account.AccountType.Value == BrokerAccountType.AccountTypeValue.CollateralAccount;

					ActiveAccountIsMultiCurrency = account.IsMulticurrencyAccount;
					break;
				}
			}
		}

		private void RefreshData()
		{
			// Rebuilds the list from the reports the client holds for the active account. A null
			// client or report list leaves it empty, and then no summary is added.
			_taskQueue.Enqueue(() =>
			{
				ClearData();

				var tallelioClient = Services.Get<TallelioClient>();

				var isCurrentPrice = IsCurrentPrice;
				var valuationCurrency = ValuationCurrency;
				var showLongName = SingletonSettings<CommonSettings>.Instance.LongNames;

				tallelioClient?.GetReportSymbolsForAccount(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)?.
					ForEach(report => AddRemoveOrUpdatePaper(report, isCurrentPrice, valuationCurrency, showLongName));

				if (Papers.Count > 0 && !Papers.Contains(_summary))
					Papers.Add(_summary);

				UpdateShareAndSummaryData();
			});
		}

		private void AddRemoveOrUpdatePaper(PositionReport report, bool isCurrentPrice, ValuationCurrencyType valuationCurrency, bool showLongName)
		{
			// Items are matched by ReportId. Found and removed: unsubscribe and drop. Found:
			// update in place. Not found and live: create, subscribe, sort. Not found and removed:
			// ignored.
			var item = Papers.Find(item => item?.ReportId?.Equals(report.ReportId) == true);

			if (item != null)
			{
				if (report.IsEmptyOrRemoved)
				{
					UnsubscribePaperItem(item);
					Papers.Remove(item);
				}
				else
				{
					item.UpdateData(report, isCurrentPrice, valuationCurrency, showLongName);
				}
			}
			else
			{
				if (!report.IsEmptyOrRemoved)
				{
					var provider = ProvidersManager.Instance.GetByMarket(report.Market);
					var symbol = provider?.FindSymbolByIsinMarket(report.Isin, report.Market);

					// The report's own account, not the active one, decides the item type and the
					// multi-currency flag.
					var account = _serviceProvider.GetSpecificBrokerAccount(item => item.Number == report.AccountNumber);

					var paperNew = CreateItem(account, new PaperItemParam
					{
						Symbol = symbol,
						Report = report,
						ValuationType = valuationCurrency,
						IsCurrentPrice = isCurrentPrice,
						IsFromMultiCurrencyAccount = account.IsMulticurrencyAccount,
						ShowSymbolLongName = showLongName
					});

					Papers.Add(paperNew);

					// Without a provider or symbol, the item stays unsubscribed until
					// OnProvidersManagerProviderReceivedSymbols finds its symbol.
					if (provider != null && symbol != null)
						provider.SubscribeSymbol(GetSubscribeParam(paperNew, symbol));

					// Sorting after each add keeps order during a refresh, which adds items one by
					// one.
					SortPapers();
				}
			}
		}

		private void ClearData()
		{
			// Every entry goes through UnsubscribePaperItem; items without a symbol are skipped
			// there.
			Papers.ForEach(item =>
			{
				UnsubscribePaperItem(item);
			});

			Papers.Clear();
			_summary.ClearData();
		}

		private void RecalculatePaperData(bool isCurrentPrice, ValuationCurrencyType valuationCurrency)
		{
			_taskQueue.Enqueue(() =>
			{
				Papers.ForEach(item =>
				{
					item.UpdateData(isCurrentPrice, valuationCurrency);
				});

				// The summary is reset, then rebuilt from every item by UpdateShareAndSummaryData.
				_summary.ClearData();
				UpdateShareAndSummaryData();
			});
		}

		private void UnsubscribePaperItem(PaperItem item)
		{
			if (item.Symbol != null)
			{
				var provider = ProvidersManager.Instance.Get(item.Symbol.ProviderCode);

				provider?.StopSubscribeSymbol(new UnSubscribeParams
				{
					Symbol = item.Symbol,
					DataReceiver = item
				});
			}
		}

		private void UpdateShareAndSummaryData()
		{
			// Does nothing for accounts outside the share market or for an empty list.
			if (IsFromShareMarket.Value && Papers.Count > 0)
			{
				double totalValue = 0;

				Papers.ForEach(item =>
				{
					item.UpdateSummaryData(_summary);
					// Missing current values count as zero. With values 300 and 700, totalValue is
					// 1000 and each item gets UpdateShareInWallet(1000).
					totalValue += item.CurrentValue.GetValueOrDefault();
				});

				// Multi-currency accounts skip the share-in-wallet step.
				if (!ActiveAccountIsMultiCurrency)
				{
					Papers.ForEach(item =>
					{
						item.UpdateShareInWallet(totalValue);
					});
				}

				_summary.CommitData();
			}
		}

		private void SortPapers()
		{
			// Items with an empty AssetName sort after the rest: an empty left returns 1, an empty
			// right returns -1; others use the item's CompareTo.
			Papers.Sort((left, right) =>
			{
				if (string.IsNullOrEmpty(left.AssetName))
					return 1;

				if (string.IsNullOrEmpty(right.AssetName))
					return -1;

				return left.CompareTo(right);
			});
		}

		private PaperItem CreateItem(BrokerAccount account, PaperItemParam param)
		{
			// Accounts in the Fk segment get contract items; all other accounts get share items.
			if (account.IsFromMarketSemgent(ValueMarket.Fk))
				return new PaperContractItem(param);

			else
				return new PaperShareItem(param);
		}

		/// <summary>
		/// The item is the data receiver, matching the receiver UnsubscribePaperItem passes when
		/// stopping the subscription.
		/// </summary>
		private SubscribeParams GetSubscribeParam(PaperItem item, Symbol symbol)
		{
			return new SubscribeParams
			{
				DataReceiver = item,
				Symbol = symbol,
				SubscribeDataTypeAndInterval = SubscribeDataTypeAndInterval.CreateLastSessionSubscription()
			};
		}
	}
}

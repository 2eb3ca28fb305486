/*
 * Keeps the draft of a new or edited order in Data and fills its defaults from live market data,
 * the security info response, the user's settings and the account's holdings. Either Init overload
 * builds Data. InitSymbol subscribes the shared DataReceiver to the symbol. When the receiver
 * reports all data, UpdateSymbol picks an account for the symbol's market segment, sets the
 * currency and recomputes count, limit and order type. While ShouldGetNorsavanSecInfo is set, the
 * caller is expected to fetch security info, call OnGetNorsavanSecInfo and pass the result to
 * UpdateNorsavanSecInfo. Uninit ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvroMex;
using EvroMex.Accounts;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using ElteVex;
using ElteVex.Enums;
using ElteVex.EnumTools;
using ElteVex.Provider;
using Welralin.FenveTec.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Logic;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi;

namespace Welralin.FenveTec
{
	public class NewCommisionData
	{
		public CommisionData Data
		{
			get;
			set;
		}

		/// <summary>
		/// Set by SetGetNorsavanSecInfo whenever both a symbol and an account id are known, and
		/// cleared only by OnGetNorsavanSecInfo.
		/// </summary>
		public bool ShouldGetNorsavanSecInfo
		{
			get;
			private set;
		}
		/// <summary>
		/// Set by UpdateSymbol when neither the current account nor any other account covers the
		/// symbol's market segment; in that case count and limit are not recomputed.
		/// </summary>
		public bool AccountForSymbolUnavailable
		{
			get;
			private set;
		}

		/// <summary>
		/// Reset to null each time a new request is flagged. The count and limit calculations treat
		/// null as having no closing price or holdings data.
		/// </summary>
		public SecInfoResponse SecInfoResponse
		{
			get;
			private set;
		}

		public event EmptyArgsVoidDelegate SymbolDataReceived;

		/// <summary>
		/// Raised by UpdateLimitAndType when no limit could be found, so the next security info
		/// response triggers a second attempt.
		/// </summary>
		private bool _waitForOfferFromSecInfo;
		/// <summary>
		/// Which level of the order book the initial limit, type and count are taken from; 0 is the
		/// first offer.
		/// </summary>
		private int _offerIndex;

		private ElteVex.Provider.Symbol _requestedSymbol;

		/// <summary>
		/// Passed to the account-balance and order-value count calculations; changed only through
		/// UpdateOrderQuoty.
		/// </summary>
		private int _orderQuoty = 0;

		/// <summary>
		/// Used at most once by SetAccountWithDefaultCurrency for a multicurrency account, then
		/// cleared so later account changes fall back to the settings.
		/// </summary>
		private Currency _currencyOverride = null;

		public readonly Logic.NewCommisionDataReceiver DataReceiver = new Logic.NewCommisionDataReceiver();

		public ElteVex.Provider.Symbol RequestedSymbol
		{
			get
			{
				// Falls back to Data.Symbol while no subscription is active, for example after
				// DeinitSymbol.
				return _requestedSymbol ?? Data?.Symbol;
			}
		}

		public SymbolProperties RequestedProperties
		{
			get
			{
				return DataReceiver.RequestedProperties;
			}
		}

		public bool PropertiesReceived
		{
			get
			{
				return DataReceiver.SymbolPropertiesReceived;
			}
		}

		public bool IsModifying
		{
			get
			{
				// Requires Data to be set; only the Init overload that takes an existing order
				// with modify set stores the order id.
				return Data.NormetorOrderId != null;
			}
		}

		/// <summary>
		/// Reset to Int32.MaxValue at the start of every GetInitialCount. It is narrowed only by
		/// the share balance and value calculations and by CalculateDefaultCount outside the
		/// derivative segment.
		/// </summary>
		public int MaxCount
		{
			get;
			private set;
		} = Int32.MaxValue;

		/// <summary>
		/// Holdings of the requested symbol on the current account, one entry per position report;
		/// rebuilt every time an account is applied.
		/// </summary>
		private readonly List<WalletPaperCount> _walletPaperCount = new List<WalletPaperCount>();

		/// <summary>
		/// Sets up data from an existing order. It may be called only once, and a second call
		/// throws. IsModifying depends on NormetorOrderId being set here.
		/// </summary>
		public void Init(Order order, Currency currency, bool modify)
		{
			if (Data != null)
				throw new Exception("Nowe zlecenie jest już zainicjowane.");

			_currencyOverride = currency;

			// A missing expiry date falls back to the trade date, and a missing expiry time falls
			// back to 17:05. Quantities are cast to int, so fractional amounts are truncated.
			Data = new CommisionData
			{
				AccountId = order.AccountNumber,
				AccountCurrency = order.SettlementCurrency,
				OrderSide = order.Side.Value,
				DateFrom = order.TradeDate,
				DateTo = order.ExpireDate ?? order.TradeDate,
				TimeTo = (order.ExpireTime.HasValue) ? order.ExpireTime.Value.TimeOfDay : new TimeSpan(17, 5, 0),
				OrderType = order.Type.Value,
				DeferredPayment = (DeferredPaymentType)order.Otp.Value,
				Limit = order.Price.GetValueOrDefault(),
				Count = (int)order.OrderQty,
				Symbol = Services.Get<NomServiceProvider>().FindSymbolByMarketIsin(order.Market, order.Isin),
				CountChanged = true,
				Wmin = (int)order.MinQty.GetValueOrDefault(),
				Wuj = (int)order.MaxFloor.GetValueOrDefault(),
			};
			// Starts the market data subscription; the account and currency are reconciled later
			// in UpdateSymbol, once the provider has delivered everything.
			InitSymbol(Data.Symbol);

			// Validity values not listed here leave TimeInForce as CommisionData's initial value.
			switch (order.ValidityOrderType.Value)
			{
				case ValidityOrderType.ValidityOrderValue.Blank:
					{
						Data.TimeInForce = TimeInForceInternal.ValueType.Day;
						break;
					}
				case ValidityOrderType.ValidityOrderValue.Fixing:
					{
						Data.TimeInForce = TimeInForceInternal.ValueType.Fixing;
						break;
					}
				case ValidityOrderType.ValidityOrderValue.Close:
					{
						Data.TimeInForce = TimeInForceInternal.ValueType.OnClose;
						break;
					}
				case ValidityOrderType.ValidityOrderValue.Time_Day:
					{
						if (order.ExpireTime.HasValue)
						{
							Data.TimeInForce = TimeInForceInternal.ValueType.ToTime;
						}
						else
						{
							Data.TimeInForce = TimeInForceInternal.ValueType.ToDay;
						}
						break;
					}
				case ValidityOrderType.ValidityOrderValue.Uan:
					{
						Data.TimeInForce = TimeInForceInternal.ValueType.Wia;
						break;
					}
				case ValidityOrderType.ValidityOrderValue.Ual:
					{
						Data.TimeInForce = TimeInForceInternal.ValueType.Wla;
						break;
					}
			}

			// For market-with-protection orders the order's price is the activation level, so it
			// moves to ActivationLimit and the plain limit is zeroed.
			if (Data.OrderType.Value == OrderType.ValueType.MarketWIthProtection)
			{
				Data.ActivationLimit = order.Price.GetValueOrDefault();
				Data.Limit = 0;
			}
			else
				Data.ActivationLimit = order.ActivationLimit.GetValueOrDefault();

			// The form edits stop-loss limit as Limit and trailing stop limit as Market; the
			// activation limit copied above keeps the trigger level.
			if (Data.OrderType.Value == OrderType.ValueType.StopLossLimit)
				Data.OrderType = OrderType.ValueType.Limit;

			if (Data.OrderType.Value == OrderType.ValueType.TrailingStopLimit)
				Data.OrderType = OrderType.ValueType.Market;

			// Keeping the order ids makes IsModifying true. Without modify the order is used as a
			// template, so its dates are reset to today and moved past a weekend.
			if (modify)
			{
				Data.NormetorOrderId = order.NormetorOrderId;
				Data.DisplayOrderId = order.DisplayOrderId;
			}
			else
			{
				Data.DateFrom = DateTime.Now;
				Data.DateTo = DateTime.Now;
				FixDates();
			}

			SetGetNorsavanSecInfo();
		}

		/// <summary>
		/// Builds Data only if none exists yet, but the offer index and currency override are
		/// stored even when Data already exists. Count starts at 0 with CountChanged false, so
		/// UpdateInitaialCount may fill it in later.
		/// </summary>
		public void Init(OrderSide orderSide, Currency currency, int offerIndex = 0)
		{
			_offerIndex = offerIndex;
			_currencyOverride = currency;

			if (Data == null)
			{
				if (orderSide == null)
				{
					orderSide = OrderSide.SideValue.Blank;
				}

				Data = new CommisionData
				{
					AccountId = Sitana.Framework.Settings.SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber,
					OrderSide = orderSide,
					DateFrom = DateTime.Now,
					DateTo = DateTime.Now,
					OrderType = DataReceiver.GetInitialOrderType(orderSide, offerIndex),
					TimeTo = new TimeSpan(17, 5, 0),
					TimeInForce = TimeInForceInternal.ValueType.Day,
					DeferredPayment = DeferredPaymentType.DeferredPaymentValue.None,
					Limit = DataReceiver.GetInitialLimit(orderSide, offerIndex),
					Count = 0,
					CountChanged = false
				};
				FixDates();


				SetGetNorsavanSecInfo();
			}
		}

		public void ResetOfferIndex()
		{
			_offerIndex = 0;
		}

		public void OnGetNorsavanSecInfo()
		{
			ShouldGetNorsavanSecInfo = false;
		}

		/// <summary>
		/// Stores the response. If an earlier UpdateLimitAndType found no limit, it runs again so
		/// the closing price can supply one.
		/// </summary>
		public void UpdateNorsavanSecInfo(SecInfoResponse response)
		{

			SecInfoResponse = response;
			// Cleared before the recalculation, which sets it again while the limit stays zero.
			if (_waitForOfferFromSecInfo)
			{
				_waitForOfferFromSecInfo = false;
				UpdateLimitAndType();
			}
		}

		/// <summary>
		/// Drops the old response so that values for a previous symbol, account or currency are not
		/// used while the new request is pending.
		/// </summary>
		private void SetGetNorsavanSecInfo()
		{
			if (Data.Symbol != null && !String.IsNullOrWhiteSpace(Data.AccountId))
			{
				ShouldGetNorsavanSecInfo = true;
				SecInfoResponse = null;
			}
		}

		public BrokerAccount GetCurrentAccount()
		{
			string accountId = Data.AccountId;
			return GetAccount(accountId);
		}

		private BrokerAccount GetAccount(string accountId)
		{
			return Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccount(
				delegate (BrokerAccount account)
				{
					return account.Number == accountId;
				});
		}

		/// <summary>
		/// Bond accounts are chosen without regard to Ike. Otherwise the XOR selects by Ike: with
		/// ike false an account whose Ike is No matches (false ^ true), and with ike true only an
		/// account whose Ike is anything else matches. Returns null when nothing fits.
		/// </summary>
		private BrokerAccount GetAccountForSegment(MarketSegment.ValueMarket type, bool ike)
		{
			List<BrokerAccount> list = Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccounts((BrokerAccount account) => account.IsFromMarketSemgent(type));

			if (list.Count > 0 && type == MarketSegment.ValueMarket.Bond)
			{
				return list.First();
			}

			foreach (BrokerAccount item in list)
			{
				if (ike ^ (item.Ike.Value == Ike.IkeValue.No))
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Takes the initial limit and type for the current side and offer index from the receiver,
		/// using the closing price as the fallback described below. For example, an offer limit of
		/// 0 and a closing price of 12.5 give Limit 12.5.
		/// </summary>
		public void UpdateLimitAndType()
		{
			double initialLimit = DataReceiver.GetInitialLimit(Data.OrderSide, _offerIndex);
			OrderType initialOrderType = DataReceiver.GetInitialOrderType(Data.OrderSide, _offerIndex);

			// The closing price from the security info is only a fallback when no market offer
			// gives a limit. If both are zero, the next UpdateNorsavanSecInfo call recalculates
			// the limit and type.
			if (initialLimit == 0.0 && SecInfoResponse?.ClosingPrice != null)
			{
				initialLimit = SecInfoResponse.ClosingPrice.Value;
			}

			// Only the plain types follow the market offer; other types, such as market with
			// protection or stop types, keep the user's choice.
			switch (Data.OrderType.Value)
			{
				case OrderType.ValueType.Market:
				case OrderType.ValueType.Limit:
				case OrderType.ValueType.AlmostMarket:
					Data.OrderType = initialOrderType;
					break;
			}

			if (initialLimit == 0.0)
			{
				_waitForOfferFromSecInfo = true;
			}
			Data.Limit = initialLimit;
		}

		/// <summary>
		/// Cash-segment symbols always get a count. Derivatives get one only with the
		/// AmountSymbolsOrOffers setting; null tells the caller to leave the count as it is.
		/// </summary>
		public int? GetInitialCountAfterNorsavanSec()
		{
			if (RequestedProperties.IsCashSegment())
			{
				return GetInitialCount(_offerIndex);
			}

			switch (Sitana.Framework.Settings.SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValueType)
			{
				case DerivateOrderValueType.AmountSymbolsOrOffers:
					return GetInitialCount(_offerIndex);
			}

			return null;
		}

		/// <summary>
		/// Metoda pobiera ilość początkową dla nowego zlecenia.
		/// </summary>
		public int GetInitialCount(int offer)
		{
			// Returns 0 when no draft or account exists yet, before MaxCount is touched.
			if (Data == null || Data.AccountId == null)
			{
				return 0;
			}
			// Reset first so that a cap from an earlier side, symbol or account does not carry
			// over.
			MaxCount = Int32.MaxValue;

			if (RequestedProperties.IsCashSegment())
			{
				switch (Sitana.Framework.Settings.SingletonSettings<NorsavanSettings>.Instance.ShareOrderValueType)
				{
					// The balance and value modes use the quantity set through UpdateOrderQuoty;
					// the offer modes use the offer index passed in.
					case ShareOrderValueType.AccountBalance:
						return CalculateShareAccountBalance(_orderQuoty);
					case ShareOrderValueType.OrderValue:
						return CalculateShareOrderValue(_orderQuoty);
					case ShareOrderValueType.OffersValue:
						return CalculateDefaultCount(offer, false);
					case ShareOrderValueType.OffersValueCumulative:
						return CalculateDefaultCount(offer, true);
				}
			}
			else
			{
				switch (Sitana.Framework.Settings.SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValueType)
				{
					case DerivateOrderValueType.AmountSymbolsOrOffers:
						return CalculateDefaultCount(offer, false);
					case DerivateOrderValueType.Amount:
						return Sitana.Framework.Settings.SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValue;
					case DerivateOrderValueType.AmountOffers:
						return OrdersHelper.CalculateDerivateAmountOffers(Data.OrderSide.Value, DataReceiver.CurrentBuyVolume, DataReceiver.CurrentSellVolume);
					case DerivateOrderValueType.AmountOffersCumulative:
						return OrdersHelper.CalculateDerivateAmountOffersCumulative(Data.OrderSide.Value, DataReceiver.CurrentBuyVolume, DataReceiver.CurrentSellVolume, offer);
				}
			}
			// Reached when the configured mode matches none of the cases above.
			throw new InvalidOperationException("Nie można wyliczyć ilości początkowej");
		}

		/// <summary>
		/// Domestic symbols leave the request unchanged. Foreign symbols also leave it unchanged
		/// until the symbol properties, which supply the quote currency, have arrived.
		/// </summary>
		public void SetForeignDataInSecInfoRequest(SecInfoRequest request)
		{
			if (Data.Symbol.Market.IsFromForeign())
			{
				if (!PropertiesReceived)
				{
					return;
				}
				request.NorsavanExchangeShortName = Data.Symbol.Market.ShortName;
				request.QuoteCurrency = RequestedProperties.Currency;
				request.SettlementCurrency = Data.AccountCurrency;
			}
		}

		/// <summary>
		/// Same rule as SetForeignDataInSecInfoRequest, applied to the order being sent.
		/// </summary>
		public void SetForeignDataInOrder(Order request)
		{
			if (Data.Symbol.Market.IsFromForeign())
			{
				if (!PropertiesReceived)
				{
					return;
				}
				request.NorsavanExchangeShortName = Data.Symbol.Market.ShortName;
				request.QuoteCurrency = RequestedProperties.Currency;
				request.SettlementCurrency = Data.AccountCurrency;
			}
		}

		/// <summary>
		/// Replaces any earlier subscription first. DeinitSymbol detaches the handler, which keeps
		/// it from being attached twice. The subscribe call is posted to the UI task, while
		/// _requestedSymbol is set at once so a later DeinitSymbol can find it.
		/// </summary>
		public void InitSymbol(ElteVex.Provider.Symbol symbol)
		{
			if (_requestedSymbol != null)
			{
				DeinitSymbol();
			}

			DataReceiver.ClearReceiverState();
			DataReceiver.OnAllDataReceived += SymbolDataReceivedFromProvider;

			UiTask.BeginInvoke(delegate
			{
				ProvidersManager.Instance.Get(symbol.ProviderCode).SubscribeSymbol(new SubscribeParams
				{
					Symbol = symbol,
					DataReceiver = DataReceiver,
					SubscribeDataTypeAndInterval = SubscribeType.StockAndIndex,
				});
			});
			_requestedSymbol = symbol;
		}

		public void Uninit()
		{
			DeinitSymbol();
			DataReceiver.ClearReceiverState();
		}

		/// <summary>
		/// An unknown account id changes nothing but still flags a security info request and
		/// returns true. A known account is applied even when it does not cover the symbol's
		/// segment; in that case the method returns false without flagging a request.
		/// </summary>
		public bool UpdateAccount(string accountId)
		{
			BrokerAccount account = GetAccount(accountId);
			if (account != null)
			{
				SetAccountWithDefaultCurrency(account);
				if (!account.IsFromMarketSemgent(RequestedProperties.MarketSegment.Value))
				{
					return false;
				}
			}
			SetGetNorsavanSecInfo();
			return true;
		}

		/// <summary>
		/// Accepts only a currency that the current account holds; a new request is flagged because
		/// the security info depends on the currency.
		/// </summary>
		public bool UpdateCurrency(Currency currency)
		{
			if (GetCurrentAccount().Currencies.Exists((Currency c) => c.Equals(currency)))
			{
				Data.AccountCurrency = currency;
				SetGetNorsavanSecInfo();
				return true;
			}
			return false;
		}

		/// <summary>
		/// GetInitialCount always runs, which refreshes MaxCount, but the count is overwritten only
		/// if the user has not edited it.
		/// </summary>
		public void UpdateInitaialCount()
		{
			int initialCount = GetInitialCount(_offerIndex);
			if (!Data.CountChanged)
			{
				Data.Count = initialCount;
			}
		}

		/// <summary>
		/// A count of zero or less is treated as unedited, so the default for the new side replaces
		/// it.
		/// </summary>
		public void UpdateSide(OrderSide side)
		{
			Data.OrderSide = side;
			if (Data.Count <= 0)
			{
				Data.CountChanged = false;
			}

			UpdateInitaialCount();
			UpdateLimitAndType();
		}

		public void UpdateOrderQuoty(int orderQuoty)
		{
			_orderQuoty = orderQuoty;
		}

		/// <summary>
		/// Recomputes when the symbol changed or the count is negative. The current account is kept
		/// if it covers the segment; otherwise a non-IKE account is tried first, then an IKE
		/// account.
		/// </summary>
		private void UpdateSymbol(ElteVex.Provider.Symbol symbol, SymbolProperties properties)
		{
			bool flag = Data.Symbol != symbol || Data.Count < 0;
			Data.Symbol = symbol;

			var account = GetCurrentAccount();
			if (account == null || !account.IsFromMarketSemgent(properties.MarketSegment.Value))
			{
				account = GetAccountForSegment(properties.MarketSegment.Value, false);
				if (account == null)
					account = GetAccountForSegment(properties.MarketSegment.Value, true);
			}
			if (account != null)
			{
				SetAccountWithDefaultCurrency(account);
				AccountForSymbolUnavailable = false;
			}
			else
			{
				AccountForSymbolUnavailable = true;
				return;
			}

			// Clearing CountChanged after the new default marks the count as automatic again.
			if (flag)
			{
				Data.Count = GetInitialCount(_offerIndex);
				UpdateLimitAndType();
				SetGetNorsavanSecInfo();
				Data.CountChanged = false;
			}
		}

		/// <summary>
		/// Unsubscribes only when a symbol is active, but always detaches the handler and clears
		/// the receiver data.
		/// </summary>
		private void DeinitSymbol()
		{
			if (_requestedSymbol != null)
			{
				ProvidersManager.Instance.Get(_requestedSymbol.ProviderCode).StopSubscribeSymbol(new UnSubscribeParams
				{
					Symbol = _requestedSymbol,
					DataReceiver = DataReceiver,
				});
			}
			DataReceiver.OnAllDataReceived -= SymbolDataReceivedFromProvider;
			_requestedSymbol = null;
			DataReceiver.ClearReceiverData();
		}

		/// <summary>
		/// Raised by the receiver's OnAllDataReceived. The draft is updated first so that
		/// SymbolDataReceived listeners see the new account and count.
		/// </summary>
		private void SymbolDataReceivedFromProvider()
		{
			UpdateSymbol(_requestedSymbol, RequestedProperties);

			SymbolDataReceived?.Invoke();
		}

		/// <summary>
		/// Uses the holdings in the settlement currency and updates MaxCount before the count is
		/// computed.
		/// </summary>
		private int CalculateShareAccountBalance(int orderQty)
		{
			var paperCount = FindWalletPaperCount(Data.AccountCurrency);
			CalculateMaxCount(paperCount);
			return OrdersHelper.CalculateShareAccountBalance(Data.OrderSide.Value, orderQty, SecInfoResponse, paperCount);
		}

		private int CalculateShareOrderValue(int orderQty)
		{
			var paperCount = FindWalletPaperCount(Data.AccountCurrency);
			CalculateMaxCount(paperCount);
			return OrdersHelper.CalculateShareOrderValue(Data.OrderSide.Value, orderQty, SecInfoResponse, paperCount);
		}

		private void CalculateMaxCount(WalletPaperCount? paperCount)
		{
			MaxCount = OrdersHelper.CalculateMaxCount(Data.OrderSide.Value, SecInfoResponse, paperCount);
		}

		/// <summary>
		/// Returns the first holding in that currency, or null when the account holds none.
		/// </summary>
		private WalletPaperCount? FindWalletPaperCount(Currency currency)
		{
			int num = _walletPaperCount.FindIndex(w => w.PaperCurrency.Equals(currency));
			if (num != -1)
			{
				return _walletPaperCount[num];
			}
			return null;
		}

		/// <summary>
		/// A cash-segment buy takes the sell-side volume. For derivatives, B110 (0 when absent)
		/// decides: selling with B110 5 gives 5, otherwise the buy-side volume; buying with B110 -3
		/// gives 3, otherwise the sell-side volume. Any other case caps the count at B110, so B110
		/// 150 with a buy-side volume of 200 gives 150.
		/// </summary>
		private int CalculateDefaultCount(int offer, bool cumulative)
		{
			if (Data.OrderSide == OrderSide.SideValue.Buy && RequestedProperties.IsCashSegment())
			{
				return GetOfferVolume(DataReceiver.CurrentSellVolume);
			}
			double num = 0.0;
			if (SecInfoResponse != null && SecInfoResponse.B110.HasValue)
			{
				num = SecInfoResponse.B110.Value;
			}
			if (RequestedProperties.MarketSegment.Value == MarketSegment.ValueMarket.Derivative)
			{
				if (Data.OrderSide == OrderSide.SideValue.Sell)
				{
					if (num > 0.0)
					{
						return (int)num;
					}
					return GetOfferVolume(DataReceiver.CurrentBuyVolume);
				}
				if (num >= 0.0)
				{
					return GetOfferVolume(DataReceiver.CurrentSellVolume);
				}
				return (int)(0.0 - num);
			}
			MaxCount = (int)num;
			int offerVolume = GetOfferVolume(DataReceiver.CurrentBuyVolume);
			if (offerVolume < MaxCount)
			{
				return offerVolume;
			}
			return MaxCount;
			// Without cumulation it reads the volume at the offer index, which must be inside the
			// array; with cumulation the helper sums the volumes.
			int GetOfferVolume(double[] offerArray)
			{
				if (!cumulative)
				{
					return (int)offerArray[offer];
				}
				return OrdersHelper.GetCumulativeOffersValue(offerArray, offer);
			}
		}

		/// <summary>
		/// Cleared first, so with no symbol the holdings stay empty. Only reports that have an
		/// amount and match both the symbol's ISIN and its market are kept; the symbol is captured
		/// in a local for the delegate.
		/// </summary>
		private void EnumerateWalletCount()
		{
			_walletPaperCount.Clear();
			if (_requestedSymbol == null)
				return;
			ElteVex.Provider.Symbol currentSymbol = _requestedSymbol;
			Services.Get<TallelioClient>()?.GetReportSymbolsForAccount(Data.AccountId)?.ForEach(delegate (PositionReport report)
			{
				if (report.Amount.HasValue && report.Isin == currentSymbol.Isin && report.Market.Equals(currentSymbol.Market))
				{
					_walletPaperCount.Add(new WalletPaperCount
					{
						PaperCurrency = report.SettlementCurrency,
						PaperQty = (int)report.Amount.GetValueOrDefault()
					});
				}
			});
		}

		/// <summary>
		/// Moves each date forward to the next weekday; for example, a Saturday advances twice to
		/// Monday.
		/// </summary>
		private void FixDates()
		{
			while (Data.DateFrom.DayOfWeek == DayOfWeek.Sunday || Data.DateFrom.DayOfWeek == DayOfWeek.Saturday)
			{
				Data.DateFrom = Data.DateFrom.AddDays(1.0);
			}
			while (Data.DateTo.DayOfWeek == DayOfWeek.Sunday || Data.DateTo.DayOfWeek == DayOfWeek.Saturday)
			{
				Data.DateTo = Data.DateTo.AddDays(1.0);
			}
		}

		/// <summary>
		/// The account id is always replaced, but an edited order keeps its currency. The currency
		/// is PLN on a single-currency account or on a GPW market. Otherwise it comes from the
		/// override or the market setting, with SAME meaning the symbol's quote currency and
		/// UNKNOWN meaning GBP. If the account lacks that currency, its first listed currency is
		/// used.
		/// </summary>
		private void SetAccountWithDefaultCurrency(BrokerAccount account)
		{
			Data.AccountId = account.Number;
			if (!IsModifying)
			{
				if (!account.IsMulticurrencyAccount)
				{
					Data.AccountCurrency = new Currency(Currency.ValueType.PLN);
				}
				else
				{
					Currency.ValueType defaultCurrency = ((!RequestedSymbol.Market.IsFromGpw()) ? (_currencyOverride?.Value ?? Sitana.Framework.Settings.SingletonSettings<NorsavanSettings>.Instance.GetMarketCurrency(RequestedSymbol.Market.ShortName)) : Currency.ValueType.PLN);
					if (defaultCurrency == Currency.ValueType.SAME)
					{
						defaultCurrency = RequestedProperties.Currency.Value;
					}
					if (defaultCurrency == Currency.ValueType.UNKNOWN)
					{
						defaultCurrency = Currency.ValueType.GBP;
					}
					Data.AccountCurrency = ((account.Currencies.Exists((Currency c) => c.Value == defaultCurrency)) ? new Currency(defaultCurrency) : account.Currencies.First());
					_currencyOverride = null;
				}
			}
			// Holdings depend on the account, so they are re-read after every account change.
			EnumerateWalletCount();
		}
	};
}

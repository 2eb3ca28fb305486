/*
 * Turns trade execution reports and account position reports into observable values for the UI to
 * bind to. TransactionItem copies one execution report into shared fields, picks the asset name to
 * show, and recomputes value and commission whenever the valuation currency changes. Each item
 * pushes its totals into a TransactionSummaryItem through UpdateSummaryData. That summary adds
 * them up per side until UpdateValues publishes the totals and empties its store.
 * AccountSummaryBase subscribes to position reports when it is built and unsubscribes in Clear,
 * and its subclasses copy report fields into their displayed amounts.
 */
using System;
using System.Collections.Generic;
using EvroMex;
using EvroMex.MessagesReceived;
using ElteVex.Common;
using ElteVex.Enums;
using ElteVex.EnumTools;
using ElteVex.Provider;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Settings;

namespace Welralin.FenveTec.DataObjects
{
    /// <summary>
    /// One transaction row built from an OrderExecutionReport; its symbol, the name display mode
    /// and the valuation currency can all be changed after construction through the overrides
    /// below.
    /// </summary>
    public class TransactionItem : TransactionItemBase
    {
        /// <summary>
        /// Kept so that UpdateSymbol and UpdateShowLongName can rerun SetAssetName with the current
        /// mode.
        /// </summary>
        bool _showLongName;
        /// <summary>
        /// The report's own names are used only while no Symbol is known; UpdateSymbol empties them
        /// once a real symbol arrives.
        /// </summary>
        private string _executionReportLongName = string.Empty;
        private string _executionReportShortName = string.Empty;

        public TransactionItem(Symbol symbol, SymbolProperties properties, OrderExecutionReport order,
            ValuationCurrencyType type, bool showLongName)
            : base(symbol, order)
        {
            _showLongName = showLongName;
            // Must be set before MarketDesc, SetAssetName and UpdateValues below, because all
            // three branch on it.
            IsFromGpw = order.Market.Equals(SymbolsTools.GPWMarket);
            Side = new SharedValue<ElteVex.Enums.OrderSide>(order.OrderSide);

            // GPW rows leave MarketDesc empty; other markets show the market together with the
            // quote currency.
            if (!IsFromGpw)
                MarketDesc.StringValue = NorsavanDataHelper.FormatMarketCurrency(order.Market, order.QuoteCurrency);

            OrderDate = NorsavanDataHelper.FormatTransactionDateTime(order.TransactTime);
            Isin = order.Isin;
            SettlementCurrency = order.SettlementCurrency;
            QuoteCurrency = order.QuoteCurrency;
            ExchangeFromCurrency = order.ExchangeCurrencyFrom;
            ExchangeToCurrency = order.ExchangeCurrencyTo;
            ExchangeRateBind = NorsavanDataHelper.FormatValue(order.ExchangeRate, NorsavanDataHelper.GetMinPrecExchangeRate,
                NorsavanDataHelper.GetMaxPrecExchangeRate);
            // CountBind holds the executed quantity, which UpdateSummaryData later passes to the
            // summary.
            CountBind.Set(order.LastQty);
            CurrentPriceBind.Set(order.LastPx);
            SettCurrencyBind = SettlementCurrency.ValueDesc;

            // Without a symbol, the names carried in the report are stored for later calls and
            // used instead.
            if (symbol != null)
                SetAssetName(symbol.LongName, symbol.ShortName, _showLongName);
            else
            {
                _executionReportLongName = order.SymbolLongName;
                _executionReportShortName = order.SymbolShortName;
                SetAssetName(_executionReportLongName, _executionReportShortName, _showLongName);
            }

            UpdateSymbolProperties(properties);
            // Runs last because it reads the currencies and the order assigned above.
            UpdateValues(type);
        }

        public bool IsBuySide => Side.Value.IsBuySide;

        public bool IsFromGpw { get; }
        public string Isin { get; }
        public string OrderDate { get; }
        public string SettCurrencyBind { get; }

        public Currency SettlementCurrency { get; }
        public Currency QuoteCurrency { get; }
        public Currency ExchangeFromCurrency { get; }
        public Currency ExchangeToCurrency { get; }
        public readonly SharedValue<bool> Expanded = new SharedValue<bool>(false);
        public readonly SharedValue<OrderSide> Side = new SharedValue<OrderSide>();

        public readonly SharedString TransValueDesc = new SharedString();
        public readonly SharedString TransCommisionDesc = new SharedString();
        public readonly SharedString MarketDesc = new SharedString();
        public readonly SharedString AssetNameBind = new SharedString();
        public readonly SharedString AssetLongName = new SharedString();
        public readonly SharedString CurrentCurrencyDesc = new SharedString();
        public readonly SharedString CurrentCurrencyBind = new SharedString();
        public readonly SharedString ExchangeRateBind = new SharedString();
        public readonly SharedFieldValue CurrentPriceBind = new SharedFieldValue(NorsavanDataHelper.DefaultPrec);
        public readonly SharedFieldValue CountBind = new SharedFieldValue(0);
        public readonly SharedFieldValue CurrentValueBind = new SharedFieldValue(NorsavanDataHelper.DefaultPrec);
        public readonly SharedFieldValue CurrentCommisionBind = new SharedFieldValue(NorsavanDataHelper.DefaultPrec);

        /// <summary>
        /// A null symbol still clears Symbol in the base but leaves the displayed names as they
        /// are. If the report names were already emptied by an earlier non-null symbol, a later
        /// UpdateShowLongName then falls back to the ISIN.
        /// </summary>
        public override void UpdateSymbol(Symbol symbol, SymbolProperties properties, ValuationCurrencyType type)
        {
            base.UpdateSymbol(symbol, properties, type);
            if (symbol != null)
            {
                _executionReportLongName = string.Empty;
                _executionReportShortName = string.Empty;
                SetAssetName(symbol.LongName, symbol.ShortName, _showLongName);
            }

            UpdateSymbolProperties(properties);
            UpdateValues(type);
        }

        /// <summary>
        /// Only the currency labels, value and commission depend on the valuation type, so
        /// everything else is left alone.
        /// </summary>
        public override void UpdateValuationCurrency(ValuationCurrencyType type)
        {
            UpdateValues(type);
        }

        /// <summary>
        /// The shared fields are unwrapped down to the raw double. A null value or commission,
        /// for example after a zero exchange rate, counts as zero.
        /// </summary>
        public override void UpdateSummaryData(TransactionSummaryItem summaryItem)
        {
            // The raw side value picks the summary bucket, so buy and sell rows are totalled
            // separately.
            summaryItem.AddValue(
                Side.Value.Value,
                CurrentValueBind.Value.Value.Value,
                CountBind.Value.Value.Value,
                CurrentCommisionBind.Value.Value.Value);
        }

        public override bool IsFilterValid(TransactionFilter filter)
        {
            // The row passes only if both the symbol and the execution report pass the filter.
            return filter.IsValidSymbol(Symbol) && filter.IsValidExecutionReport(Order);
        }

        /// <summary>
        /// Stores the mode and rebuilds the displayed name from the symbol if there is one, or else
        /// from the saved report names.
        /// </summary>
        public override void UpdateShowLongName(bool showLongName)
        {
            _showLongName = showLongName;

            if (Symbol != null)
                SetAssetName(Symbol.LongName, Symbol.ShortName, _showLongName);
            else
                SetAssetName(_executionReportLongName, _executionReportShortName, _showLongName);
        }

        /// <summary>
        /// Names count as available only when both are non-empty; otherwise the ISIN is shown. On
        /// GPW, the long name replaces the short one only when showLongName is true, and
        /// AssetLongName stays empty. For other markets, AssetNameBind is always the short name and
        /// AssetLongName carries the long name, or the ISIN when names are missing.
        /// </summary>
        void SetAssetName(string longName, string shortName, bool showLongName)
        {
            var isNamesAvailable = !string.IsNullOrEmpty(longName) && !string.IsNullOrEmpty(shortName);

            AssetNameBind.StringValue =
                isNamesAvailable
                    ? IsFromGpw && showLongName
                        ? longName
                        : shortName
                    : Order.Isin;

            AssetLongName.StringValue =
                isNamesAvailable
                    ? IsFromGpw ? string.Empty : longName
                    : IsFromGpw ? string.Empty : Order.Isin;
        }

        void UpdateSymbolProperties(SymbolProperties properties)
        {
            // Null properties keep the price precision it already had.
            if (properties != null)
                CurrentPriceBind.UpdatePrecission(properties.Precision, properties.MaxPrecision, false);
        }

        /// <summary>
        /// Settlement selects the settlement currency; every other type takes the else branch and
        /// uses the quote currency. The labels are set first, then value and commission are
        /// recalculated for that type.
        /// </summary>
        void UpdateValues(ValuationCurrencyType type)
        {
            if (type == ValuationCurrencyType.Settlement)
            {
                CurrentValuationCurrency = SettlementCurrency;
                CurrentCurrencyDesc.StringValue = AppDictionary.Instance[":TransSettCurr"];
                CurrentCurrencyBind.StringValue = SettlementCurrency.ValueDesc;
                TransValueDesc.StringValue = string.Format(AppDictionary.Instance[":TransValue"],
                    SettlementCurrency);
                TransCommisionDesc.StringValue =
                    string.Format(AppDictionary.Instance[":TransCommision"], SettlementCurrency);
            }
            else
            {
                CurrentValuationCurrency = QuoteCurrency;
                CurrentCurrencyDesc.StringValue = AppDictionary.Instance[":TransQuoteCurr"];
                CurrentCurrencyBind.StringValue = QuoteCurrency.ValueDesc;
                TransValueDesc.StringValue = string.Format(AppDictionary.Instance[":TransValue"],
                    QuoteCurrency);
                TransCommisionDesc.StringValue =
                    string.Format(AppDictionary.Instance[":TransCommision"], QuoteCurrency);
            }

            // Gross amount and commission go through the same conversion, so both always show in
            // the same currency.
            CurrentValueBind.Set(CalculateValueByExchangeRate(Order.GrossTradeAmt, Order.ExchangeRate, type));
            CurrentCommisionBind.Set(CalculateValueByExchangeRate(Order.Commision, Order.ExchangeRate, type));
        }

        /// <summary>
        /// Divides by the rate only for a non-GPW order valued in quote currency whose exchange
        /// currencies differ, when both value and rate are present. For example, an amount of 1000
        /// at a rate of 4 gives 250. A zero rate gives null rather than a division result. In every
        /// other case the value comes back unchanged, including null.
        /// </summary>
        double? CalculateValueByExchangeRate(double? value, double? exchangeRate,
            ValuationCurrencyType type)
        {
            if (value != null && !IsFromGpw && exchangeRate != null
                && type == ValuationCurrencyType.Quote
                && !ExchangeFromCurrency.Equals(ExchangeToCurrency))
            {
                if (exchangeRate.Value == 0)
                    return null;
                return value.Value/exchangeRate.Value;
            }

            return value;
        }
    }

    /// <summary>
    /// Base for account balance panels. The constructor subscribes to the client's position
    /// reports, and Clear removes that subscription; until Clear runs, the client's event keeps the
    /// instance reachable and updating.
    /// </summary>
    public abstract class AccountSummaryBase
    {
        protected TallelioClient _tallelioClient;

        protected AccountSummaryBase()
        {
            _tallelioClient = Services.Get<TallelioClient>();
            _tallelioClient.PositionReportHandler += OnPositionReport;
        }

        void OnPositionReport(object sender, PositionReportEventArgs args)
        {
            // The report is handled on the UI thread. The active account is read there, so it is
            // checked when the delegate actually runs.
            UiTask.BeginInvoke(delegate
            {
                // Only account-level reports (no ISIN) for the currently active account update the
                // summary; per-instrument reports are ignored.
                if (args.PositionReport != null
                    && args.PositionReport.Isin == null
                    && args.PositionReport.AccountNumber ==
                    SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
                {
                    UpdateAccountSummary(args.PositionReport);
                }
            });
        }

        public void Clear()
        {
            _tallelioClient.PositionReportHandler -= OnPositionReport;
        }

        /// <summary>
        /// Pulls the PLN financial report for the active account from the client. When none is
        /// found, an empty PositionReport is passed on, so every field shows its default value.
        /// </summary>
        internal virtual void UpdateAccountSummary()
        {
            var report =
                _tallelioClient.FindPositionReportFinancial(
                    SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber,
                    new Currency(Currency.ValueType.PLN));
            if (report == null)
                report = new PositionReport();

            UpdateAccountSummary(report);
        }

        /// <summary>
        /// Implementations must accept only non-null reports; both shown here throw on null.
        /// </summary>
        internal abstract void UpdateAccountSummary(PositionReport report);
    }

    /// <summary>
    /// Balance panel for one account type. Each report field is copied into its own shared value,
    /// and a missing field becomes 0 through GetValueOrDefault.
    /// </summary>
    public class AccountSummaryContracted : AccountSummaryBase
    {
        internal override void UpdateAccountSummary(PositionReport report)
        {
            if (report == null)
                throw new ArgumentNullException("report");

            Cash.Set(report.BCSH.GetValueOrDefault());
            CashLocked.Set(report.BCLO.GetValueOrDefault());
            Deposit.Set(report.BDPT.GetValueOrDefault());
            DepositLocked.Set(report.BDPL.GetValueOrDefault());
            DepositFree.Set(report.BDPA.GetValueOrDefault());
            Profit.Set(report.BDLS.GetValueOrDefault());
            CompleteAmount.Set(report.BSPA.GetValueOrDefault());
            TotalValue.Set(report.BWVL.GetValueOrDefault());
        }

        public readonly SharedFieldValue CashLocked = new SharedFieldValue(2);
        public readonly SharedFieldValue Cash = new SharedFieldValue(2);
        public readonly SharedFieldValue Deposit = new SharedFieldValue(2);
        public readonly SharedFieldValue DepositLocked = new SharedFieldValue(2);
        public readonly SharedFieldValue DepositFree = new SharedFieldValue(2);
        public readonly SharedFieldValue Profit = new SharedFieldValue(2);
        public readonly SharedFieldValue CompleteAmount = new SharedFieldValue(2);
        public readonly SharedFieldValue TotalValue = new SharedFieldValue(2);
    }

    /// <summary>
    /// Balance panel for the other account type; it maps more report fields, and one of them with
    /// its sign flipped.
    /// </summary>
    public class AccountSummaryShare : AccountSummaryBase
    {
        internal override void UpdateAccountSummary(PositionReport report)
        {
            if (report == null)
                throw new ArgumentNullException("report");

            Resources.Set(report.BCAV.GetValueOrDefault());
            Cash.Set(report.BCSH.GetValueOrDefault());
            Dues.Set(report.BAUL.GetValueOrDefault());
            // The report value is negated before display, so a positive report amount shows as
            // negative here.
            NorsavanDues.Set(-report.BBFB.GetValueOrDefault());
            Blocked.Set(report.BFLO.GetValueOrDefault());
            PapersValue.Set(report.BSVL.GetValueOrDefault());
            AllCash.Set(report.BWVL.GetValueOrDefault());
            BlockedCash.Set(report.BCLO.GetValueOrDefault());
            BlockedDues.Set(report.BALO.GetValueOrDefault());
            MaxToBuy.Set(report.BMXB.GetValueOrDefault());
            IncludeOTP.Set(report.BMXO.GetValueOrDefault());
            ActualLimit.Set(report.BAAB.GetValueOrDefault());
            ToIncreaseBy.Set(report.BMAB.GetValueOrDefault());
        }

        public readonly SharedFieldValue Resources = new SharedFieldValue(2);
        public readonly SharedFieldValue Cash = new SharedFieldValue(2);
        public readonly SharedFieldValue Dues = new SharedFieldValue(2);
        public readonly SharedFieldValue NorsavanDues = new SharedFieldValue(2);
        public readonly SharedFieldValue Blocked = new SharedFieldValue(2);
        public readonly SharedFieldValue AllCash = new SharedFieldValue(2);
        public readonly SharedFieldValue BlockedCash = new SharedFieldValue(2);
        public readonly SharedFieldValue BlockedDues = new SharedFieldValue(2);
        public readonly SharedFieldValue PapersValue = new SharedFieldValue(2);
        public readonly SharedFieldValue MaxToBuy = new SharedFieldValue(2);
        public readonly SharedFieldValue IncludeOTP = new SharedFieldValue(2);
        public readonly SharedFieldValue ActualLimit = new SharedFieldValue(2);
        public readonly SharedFieldValue ToIncreaseBy = new SharedFieldValue(2);
    }

    /// <summary>
    /// Common base for rows. Every hook defaults to doing nothing, and IsFilterValid to true, so a
    /// subclass overrides only the behaviour it needs.
    /// </summary>
    public class TransactionItemBase
    {
        protected TransactionItemBase(Symbol symbol, OrderExecutionReport transOrder)
        {
            Symbol = symbol;
            Order = transOrder;
            // Rows built without an order, such as the more-button and summary items, get an empty
            // OrderNumber.
            OrderNumber = transOrder?.TransOrderNumber ?? string.Empty;
        }

        public OrderExecutionReport Order { get; }
        public string OrderNumber { get; }
        public Currency CurrentValuationCurrency { get; protected set; }
        public Symbol Symbol { get; private set; }

        public virtual void UpdateSymbol(Symbol symbol, SymbolProperties properties, ValuationCurrencyType type)
        {
            Symbol = symbol;
        }

        public virtual void UpdateValuationCurrency(ValuationCurrencyType type)
        {
        }

        public virtual void UpdateSummaryData(TransactionSummaryItem summaryItem)
        {
        }

        public virtual bool IsFilterValid(TransactionFilter filter)
        {
            return true;
        }

        public virtual void UpdateShowLongName(bool showLongName)
        {
        }
    }

    /// <summary>
    /// Placeholder row with no symbol and no order; it keeps every default hook.
    /// </summary>
    public class TransactionMoreButtonItem : TransactionItemBase
    {
        public TransactionMoreButtonItem() : base(null, null)
        {
        }

        public override void UpdateValuationCurrency(ValuationCurrencyType type)
        {
        }
    }

    /// <summary>
    /// Collects buy and sell totals from transaction rows and shows them as formatted strings and
    /// averages.
    /// </summary>
    public class TransactionSummaryItem : TransactionItemBase
    {
        /// <summary>
        /// Guards Values so that AddValue and UpdateValues never run over the dictionary at the
        /// same time.
        /// </summary>
        private readonly object _lockItem = new object();

        Dictionary<OrderSide.SideValue, ItemData> Values { get; } = new Dictionary<OrderSide.SideValue, ItemData>();

        public readonly SharedValue<bool> BuyIsVisible = new SharedValue<bool>();
        public readonly SharedValue<bool> SellIsVisible = new SharedValue<bool>();
        public readonly SharedString SellGrossPrice = new SharedString();
        public readonly SharedString SellCommision = new SharedString();
        public readonly SharedFieldValue SellAvgGrossPrice = new SharedFieldValue(NorsavanDataHelper.DefaultPrec, NorsavanDataHelper.DefaultPrec);
        public readonly SharedString BuyGrossPrice = new SharedString();
        public readonly SharedString BuyCommision = new SharedString();
        public readonly SharedFieldValue BuyAvgGrossPrice = new SharedFieldValue(NorsavanDataHelper.DefaultPrec, NorsavanDataHelper.DefaultPrec);

        public TransactionSummaryItem()
            : base(null, null)
        {
        }

        /// <summary>
        /// ItemData is a struct, so a copy read from the dictionary must be written back for a
        /// change to stick.
        /// </summary>
        private struct ItemData
        {
            public double GrossValue;
            public double AvgGrossValue;
            public double Commission;
            public int Count;
        }

        public override void UpdateValuationCurrency(ValuationCurrencyType type)
        {
        }

        /// <summary>
        /// Applies the symbol's price precision to both average prices; null properties leave them
        /// as they are.
        /// </summary>
        public override void UpdateSymbol(Symbol symbol, SymbolProperties properties, ValuationCurrencyType type)
        {
            base.UpdateSymbol(symbol, properties, type);
            if (properties != null)
            {
                BuyAvgGrossPrice.UpdatePrecission(properties.Precision, properties.MaxPrecision, false);
                SellAvgGrossPrice.UpdatePrecission(properties.Precision, properties.MaxPrecision, false);
            }
        }

        /// <summary>
        /// Adds to the bucket for one side. The count is truncated to int. Example: adding 1000 for
        /// 10 and then 500 for 5 gives gross 1500, count 15 and average 100. The first add divides
        /// by the double count before truncation, and a zero count there gives an infinite or NaN
        /// average.
        /// </summary>
        public void AddValue(OrderSide.SideValue side, double grossValue, double count, double commission)
        {
            lock (_lockItem)
            {
                if (Values.TryGetValue(side, out var data))
                {
                    data.GrossValue += grossValue;
                    data.Commission += commission;
                    data.Count += (int)count;
                    data.AvgGrossValue = data.GrossValue / data.Count;
                    // Writes the modified copy back into the dictionary; without this line the
                    // sums would be lost.
                    Values[side] = data;
                }
                else
                    Values.Add(side, new ItemData
                    {
                        GrossValue = grossValue,
                        Commission = commission,
                        Count = (int)count,
                        AvgGrossValue = grossValue / count,
                    });
            }
        }

        /// <summary>
        /// Publishes the collected totals, then empties the store. Each refresh must therefore add
        /// every row again before calling this, or the sides with no rows are hidden.
        /// </summary>
        public void UpdateValues()
        {
            lock (_lockItem)
            {
                int prec = NorsavanDataHelper.DefaultPrec;

                SellIsVisible.Value = Values.ContainsKey(OrderSide.SideValue.Sell);
                // A side with no collected rows is hidden, and its old strings and average stay as
                // they were.
                if (Values.TryGetValue(OrderSide.SideValue.Buy, out ItemData buyData))
                {
                    BuyIsVisible.Value = true;
                    BuyGrossPrice.StringValue = NorsavanDataHelper.FormatValue(buyData.GrossValue, prec, prec);
                    BuyCommision.StringValue = NorsavanDataHelper.FormatValue(buyData.Commission, prec, prec);
                    BuyAvgGrossPrice.Set(buyData.AvgGrossValue);
                }
                else
                    BuyIsVisible.Value = false;

                if (Values.TryGetValue(OrderSide.SideValue.Sell, out ItemData sellData))
                {
                    SellIsVisible.Value = true;
                    SellGrossPrice.StringValue = NorsavanDataHelper.FormatValue(sellData.GrossValue, prec, prec);
                    SellCommision.StringValue = NorsavanDataHelper.FormatValue(sellData.Commission, prec, prec);
                    SellAvgGrossPrice.Set(sellData.AvgGrossValue);
                }
                else
                    SellIsVisible.Value = false;

                // Clearing here means the next UpdateValues reflects only the values added after
                // this call.
                Values.Clear();
            }
        }
    }
}

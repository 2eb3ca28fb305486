/*
 * Turns one position report into display figures for a single held instrument: current or
 * reference price, position value, average buy price and profit or loss. Each backing property
 * also pushes its new value into a shared display field. The constructor and the UpdateData
 * overloads copy raw report figures into fields. RecalculateValues then derives price, value,
 * average price, valuation currency and profit from those fields, and market ticks from
 * OnCurrentState trigger the same recalculation. OnSymbolProperties must run before ticks arrive
 * for the GBX-to-GBP scaling to apply. Summary totals and the wallet share are computed only when
 * the owner asks for them.
 */
using System;

namespace Welralin.FenveTec.DataObjects
{
    public class PaperShareItem : PaperItem
    {
        /// <summary>
        /// _totalAmount is the full quantity used for value and profit math, while _value and
        /// _valueInQuoteCurrency are the reported values used whenever the live price is not
        /// applied.
        /// </summary>
        private double _amountBBLK, _totalAmount, _value, _valueInQuoteCurrency;

        private double? _amountBlocked, _referencePrice;
        private double? _referencePriceInQuoteCurrency, _avgBuyPrice;
        private double? _avgBuyPriceInQuoteCurrency, _lastMarketPrice, _exchangeRate, _profitLostOnAsset, _profitLostInPercent;
        private double? _profitLostOnItem, _shareInWallet, _currentAvgBuyPrice;

        /// <summary>
        /// _divideQuotePrice is written by OnSymbolProperties and read by OnCurrentState.
        /// _isCurrentPrice starts as true.
        /// </summary>
        private bool _divideQuotePrice, _isCurrentPrice = true;
        private ValuationCurrencyType _valuationType;
        private CommonUi.DataObjects.Currency _quoteCurrency, _valuationCurrency;

        public bool IsCurrentPrice
        {
            get => _isCurrentPrice;
            set
            {
                // An unchanged value leaves the label alone, so assigning true to a fresh instance
                // never sets the label. The constructor covers that case separately.
                if (_isCurrentPrice == value)
                    return;

                _isCurrentPrice = value;
                UpdateCurrentReferencePriceLabelDesc();
            }
        }

        public readonly Sitana.Framework.Cs.SharedValue<bool> IsVisibleAmountBlocked = new Sitana.Framework.Cs.SharedValue<bool>();
        public readonly CommonUi.DataObjects.SharedFieldValue AmountBlockedDesc = new CommonUi.DataObjects.SharedFieldValue(0);
        public readonly CommonUi.DataObjects.SharedFieldValue ProfLossOnAssetDesc = new CommonUi.DataObjects.SharedFieldValue(Logic.NorsavanDataHelper.DefaultPrec);
        public readonly CommonUi.DataObjects.SharedFieldValue ProfLossOnItemDesc = new CommonUi.DataObjects.SharedFieldValue(Logic.NorsavanDataHelper.DefaultPrec);
        public readonly CommonUi.DataObjects.SharedFieldValue AvgBuyPriceDesc = new CommonUi.DataObjects.SharedFieldValue(Logic.NorsavanDataHelper.DefaultPrec);
        public readonly Sitana.Framework.Cs.SharedString ValuationCurrencyDesc = new Sitana.Framework.Cs.SharedString();
        public readonly Sitana.Framework.Cs.SharedString ProfLossPercentDesc = new Sitana.Framework.Cs.SharedString();
        public readonly Sitana.Framework.Cs.SharedString ShareInWalletDesc = new Sitana.Framework.Cs.SharedString();
        public readonly Sitana.Framework.Cs.SharedString ExchangeRateDesc = new Sitana.Framework.Cs.SharedString();
        public readonly Sitana.Framework.Cs.SharedString MarketDesc = new Sitana.Framework.Cs.SharedString();
        public readonly Sitana.Framework.Cs.SharedString CurrentReferencePriceLabelDesc = new Sitana.Framework.Cs.SharedString();

        private double? AmountBlockedValue
        {
            get => _amountBlocked;
            set
            {
                _amountBlocked = value;

                AmountBlockedDesc.Set(value);
                // The blocked-amount row is visible only for a positive amount; null, zero or a
                // negative amount hides it.
                IsVisibleAmountBlocked.Value = (value.HasValue && value > 0);
            }
        }

        private double? ExchangeRate
        {
            get => _exchangeRate;
            set
            {
                _exchangeRate = value;
                ExchangeRateDesc.StringValue = Logic.NorsavanDataHelper.FormatValue(value,
                                                Logic.NorsavanDataHelper.GetMinPrecExchangeRate, Logic.NorsavanDataHelper.GetMaxPrecExchangeRate);
            }
        }
        public double? ProfitLostOnAsset
        {
            get => _profitLostOnAsset;
            set
            {
                _profitLostOnAsset = value;
                ProfLossOnAssetDesc.Set(value);
            }
        }
        public double? ProfitLostOnItem
        {
            get => _profitLostOnItem;
            set
            {
                _profitLostOnItem = value;
                ProfLossOnItemDesc.Set(value);
            }
        }
        public double? ProfitLostInPercent
        {
            get => _profitLostInPercent;
            set
            {
                _profitLostInPercent = value;
                ProfLossPercentDesc.StringValue = Logic.NorsavanDataHelper.FormatPrecentValue(value);
            }
        }

        private double? CurrentAvgBuyPrice
        {
            get => _currentAvgBuyPrice;
            set
            {
                _currentAvgBuyPrice = value;
                AvgBuyPriceDesc.Set(value);
            }
        }

        private CommonUi.DataObjects.Currency ValuationCurrency
        {
            get => _valuationCurrency;
            set
            {
                _valuationCurrency = value;
                ValuationCurrencyDesc.StringValue = CommonUi.DataObjects.Currency.GetSafeValueDesc(value);
            }
        }

        public bool IsFromMultiCurrencyAccount { get; }
        public bool IsFromGpwMarket { get; }
        public bool IsBondsContractsOptions { get; }
        public CommonUi.DataObjects.Currency SettlementCurrency { get; }
        public CommonUi.DataObjects.Currency QuoteCurrency { get; }
        public CommonUi.DataObjects.Currency CurrencyFrom { get; }
        public CommonUi.DataObjects.Currency CurrencyTo { get; }
        public string SettlementCurrencyDesc => SettlementCurrency.ValueDesc;
        public double? ShareInWallet
        {
            get => _shareInWallet;
            set
            {
                _shareInWallet = value;
                ShareInWalletDesc.StringValue = Logic.NorsavanDataHelper.FormatPrecentValue(value);
            }
        }

        public PaperShareItem(PaperItemParam param) : base(param)
        {
            var report = param.Report;

            IsFromMultiCurrencyAccount = param.IsFromMultiCurrencyAccount;
            IsFromGpwMarket = ElteVex.Provider.SymbolsTools.IsFromGpw(Market);

            _quoteCurrency = report.QuoteCurrency;

            SettlementCurrency = report.SettlementCurrency;
            QuoteCurrency = _quoteCurrency;
            CurrencyFrom = report.CurrencyExchFrom;
            CurrencyTo = report.CurrencyExchTo;

            // For derivatives, bonds and options the live market price is never used. Price, value
            // and the price label all fall back to the reported reference figures.
            IsBondsContractsOptions = report.SecurityType != null &&
                (report.SecurityType.Value == EvroMex.SecurityType.SecurityTypeValue.Derivatives ||
                 report.SecurityType.Value == EvroMex.SecurityType.SecurityTypeValue.Bonds ||
                 report.SecurityType.Value == EvroMex.SecurityType.SecurityTypeValue.Options);

            // For single-currency accounts MarketDesc is left untouched.
            if (IsFromMultiCurrencyAccount)
            {
                MarketDesc.StringValue = Logic.NorsavanDataHelper.FormatMarketCurrency(Market, QuoteCurrency);
            }

            _valuationType = param.ValuationType;
            IsCurrentPrice = param.IsCurrentPrice;

            // Raw report fields must be loaded before recalculating, because every derived value
            // reads them.
            UpdateData(report);
            RecalculateValues(param.IsCurrentPrice, param.ValuationType);
            // Required because the IsCurrentPrice assignment above is a no-op when the value is
            // true, which would otherwise leave the label unset.
            UpdateCurrentReferencePriceLabelDesc();
        }

        public override void OnSymbolProperties(ElteVex.Provider.Symbol symbolData, ElteVex.Provider.SymbolProperties symbolProperties)
        {
            base.OnSymbolProperties(symbolData, symbolProperties);

            var averagePrecision = GetAveragePricePrecisionNormalized(symbolProperties.Precision);
            var avgPricePrec = Logic.NorsavanDataHelper.GetAvgPricePrec;

            // Only the average-price and per-asset profit fields take the symbol-based precision;
            // the other display fields keep their default precision.
            AvgBuyPriceDesc.UpdatePrecission(averagePrecision, avgPricePrec, true);
            ProfLossOnAssetDesc.UpdatePrecission(averagePrecision, avgPricePrec, true);

            // When the position is quoted in GBP but the symbol trades in GBX, incoming ticks must
            // be scaled down by 100 to match the quote currency.
            _divideQuotePrice = _quoteCurrency.Value == CommonUi.DataObjects.Currency.ValueType.GBP
                            && symbolProperties.Currency.Value == CommonUi.DataObjects.Currency.ValueType.GBX;
        }

        public override void OnCurrentState(ref ElteVex.Containers.CurrentState currentState)
        {
            base.OnCurrentState(ref currentState);

            // A missing, zero or negative tick clears the last price, so price calculation falls
            // back to reference prices. With scaling on, a tick of 250 becomes 2.5. Ticks received
            // before OnSymbolProperties are not scaled.
            _lastMarketPrice = currentState.Value.HasValue && currentState.Value.Value > 0
                                   ? _divideQuotePrice ? currentState.Value.Value / 100 : currentState.Value.Value : (double?)null;
            RecalculateValues(IsCurrentPrice, _valuationType);
        }

        public override void UpdateData(EvroMex.MessagesReceived.PositionReport report, bool isCurrencPrice, ValuationCurrencyType valuationCurrency, bool showLongName)
        {
            base.UpdateData(report, isCurrencPrice, valuationCurrency, showLongName);

            // Store the mode before recalculating, because later ticks reuse _valuationType and
            // IsCurrentPrice.
            _valuationType = valuationCurrency;
            IsCurrentPrice = isCurrencPrice;

            UpdateData(report);
            RecalculateValues(isCurrencPrice, valuationCurrency);
        }

        public override void UpdateData(bool isCurrencPrice, ValuationCurrencyType valuationCurrency)
        {
            base.UpdateData(isCurrencPrice, valuationCurrency);

            _valuationType = valuationCurrency;
            IsCurrentPrice = isCurrencPrice;

            RecalculateValues(isCurrencPrice, valuationCurrency);
        }

        public override void UpdateSummaryData(PaperSummaryItem summaryItem)
        {
            // A null summary is skipped. A missing value or profit is added as 0, so the position
            // still counts toward its currency's entry.
            summaryItem?.AddData(ValuationCurrency, CurrentValue.GetValueOrDefault(), ProfitLostOnItem.GetValueOrDefault());
        }

        public override void UpdateShareInWallet(double totalValue)
        {
            // Example: a current value of 250 against a wallet total of 1000 gives 25. A null,
            // zero or negative value gives no share.
            ShareInWallet = CurrentValue > 0 ? CurrentValue / totalValue * 100 : (double?)null;
        }

        private void UpdateData(EvroMex.MessagesReceived.PositionReport report)
        {
            AmountBlockedValue = report.B120;
            ExchangeRate = report.CurrencyExchangeRate;
            _amountBBLK = report.BBLK.GetValueOrDefault();
            _value = report.BVAL.GetValueOrDefault();
            _avgBuyPrice = report.BSCZ;
            _avgBuyPriceInQuoteCurrency = report.BSCQ;
            _referencePrice = report.ReferencePriceInSettlementCurrency;
            _referencePriceInQuoteCurrency = report.ReferencePriceInQuoteCurrency;
            // Blocked and BBLK quantities count as held. Example: Amount 5 + blocked 2 + BBLK 3 =
            // 10. A missing blocked amount adds 0.
            _totalAmount = Amount + (AmountBlockedValue ?? 0) + _amountBBLK;
            _valueInQuoteCurrency = report.BVAQ.GetValueOrDefault();
        }

        private void RecalculateValues(bool isCurrencPrice, ValuationCurrencyType valuationCurrency)
        {
            // The order matters. Value uses the freshly computed price, and profit reads both
            // CurrentValue and CurrentAvgBuyPrice set just before it.
            CurrentPrice = CalculateCurrentPrice(isCurrencPrice, valuationCurrency);
            CurrentValue = CalculateCurrentValue(isCurrencPrice, valuationCurrency, CurrentPrice);
            CurrentAvgBuyPrice = CalculateAvgBuyPrice(valuationCurrency);
            ValuationCurrency = CalculateValuationCurrency(valuationCurrency);
            CalculateProfitLostData();
        }

        private CommonUi.DataObjects.Currency CalculateValuationCurrency(ValuationCurrencyType valuationCurrency) =>
            valuationCurrency == ValuationCurrencyType.Quote ? QuoteCurrency : SettlementCurrency;

        private double? CalculateCurrentPrice(bool isCurrencPrice, ValuationCurrencyType valuationCurrency)
        {
            // The live price applies only when requested and the instrument is not a derivative,
            // bond or option.
            var isCurrentPrice = isCurrencPrice && !IsBondsContractsOptions;
            if (IsFromGpwMarket)
            {
                // On GPW the valuation currency is ignored. The last market price is used if
                // available, otherwise the settlement reference price.
                return isCurrentPrice && _lastMarketPrice.HasValue ? _lastMarketPrice : _referencePrice;
            }

            if (isCurrentPrice)
            {
                switch (valuationCurrency)
                {
                    case ValuationCurrencyType.Settlement:
                        // Without a tick, the settlement reference price is used. Without an
                        // exchange rate, the raw market price passes through. Example: price 10 at
                        // rate 4 gives 40.
                        return _lastMarketPrice == null ? _referencePrice :
                                ExchangeRate == null ? _lastMarketPrice :
                                _lastMarketPrice * ExchangeRate;
                    case ValuationCurrencyType.Quote:
                        return _lastMarketPrice == null ? _referencePriceInQuoteCurrency : _lastMarketPrice;
                }

                // Any valuation type other than Settlement or Quote yields no price.
                return default;
            }

            // In reference mode, the stored reference price for the chosen currency is returned as
            // is.
            return valuationCurrency == ValuationCurrencyType.Settlement ? _referencePrice : _referencePriceInQuoteCurrency;
        }

        private double? CalculateCurrentValue(bool isCurrencPrice, ValuationCurrencyType valuationCurrency, double? currentPrice)
        {
            if (isCurrencPrice && !IsBondsContractsOptions)
            {
                // The live value is price times full quantity. A null price gives a null value
                // rather than 0.
                return currentPrice == null ? (double?)null : currentPrice * _totalAmount;
            }

            // Otherwise the reported value is used. GPW always takes the settlement-currency
            // value.
            return IsFromGpwMarket
                ? _value
                : (valuationCurrency == ValuationCurrencyType.Settlement ? _value : _valueInQuoteCurrency);
        }

        private double? CalculateAvgBuyPrice(ValuationCurrencyType valuationCurrency)
        {
            var avgBuyPrice = IsFromGpwMarket || valuationCurrency == ValuationCurrencyType.Settlement
                ? _avgBuyPrice : _avgBuyPriceInQuoteCurrency;

            // A null, zero or negative average price becomes null, which later blanks all three
            // profit fields.
            return avgBuyPrice > 0 ? avgBuyPrice : default;
        }

        private void CalculateProfitLostData()
        {
            // Every input must be present and the quantity positive. Otherwise all three profit
            // figures are cleared together, so they never mix old and new results.
            if (CurrentValue != null && CurrentAvgBuyPrice != null && CurrentAvgBuyPrice != 0 && _totalAmount > 0)
            {
                // Per-unit value minus average price. Example: value 1200 over 10 units against an
                // average of 100 gives 20 per unit, 20 percent, and 200 on the whole position.
                ProfitLostOnAsset = CurrentValue / _totalAmount - CurrentAvgBuyPrice;
                ProfitLostInPercent = ProfitLostOnAsset / CurrentAvgBuyPrice * 100;
                ProfitLostOnItem = ProfitLostOnAsset * _totalAmount;
            }
            else
            {
                ProfitLostOnAsset = default(double?);
                ProfitLostInPercent = default(double?);
                ProfitLostOnItem = default(double?);
            }
        }

        /// <summary>
        /// The label follows the same rule as CalculateCurrentPrice: it shows the current-price
        /// text only when the live price can actually apply.
        /// </summary>
        private void UpdateCurrentReferencePriceLabelDesc() =>
            CurrentReferencePriceLabelDesc.StringValue = _isCurrentPrice && !IsBondsContractsOptions ?
                Sitana.Framework.Ui.Core.AppDictionary.Instance[":PaperCurrentPrice"] :
                Sitana.Framework.Ui.Core.AppDictionary.Instance[":PaperReferencePrice"];
    }
}

/*
 * Base type for one portfolio position row. It takes identity and amount from a position report
 * and a display name from symbol data, writing each value into shared display objects that the UI
 * binds to. Of the data-receiver callbacks, only symbol properties do any work: they update the
 * symbol, the name and the price precision. When no symbol is known, the name falls back to names
 * carried in the report and then to the ISIN.
 */
using System;
using EvroMex;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.Interfaces;
using ElteVex.Provider;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi.DataObjects;
using Sitana.Framework.Cs;

namespace Welralin.FenveTec.DataObjects
{
    //-------------------
    // SKŁADNIK PORTFELA
    //-------------------
    public abstract class PaperItem : IDataReceiver
    {
        private double _amount;
        private double? _currentValue;
        private double? _currentPrice;

        /// <summary>
        /// Decides whether GPW instruments use their long name as the main name; changing it
        /// through UpdateShowLongName recomputes the name.
        /// </summary>
        private bool _showSymbolLongName;
        private string _assetName;
        private string _assetNameLong;
        private readonly string _fixAssetName; //nazwa fizycznego instrument z fixa, używana w przypadku braku danych symbolu.
        private readonly string _fixAssetNameLong; //nazwa fizycznego instrument z fixa, używana w przypadku braku danych symbolu.

        //dane
        public double Amount 
        {
            get => _amount;
            // Each setter also writes into the matching display object, so the bound UI sees the
            // change without a separate notification.
            private set { _amount = value; AmountDesc.Set(value); }
        }

        public string AssetName
        {
            get => _assetName; 
            private set { _assetName = value; AssetNameDesc.StringValue = _assetName; }
        }

        public string AssetNameLong
        {
            get => _assetNameLong;
            private set { _assetNameLong = value; AssetNameLongDesc.StringValue = _assetNameLong; }
        }

        public double? CurrentValue
        {
            get => _currentValue;
            // Protected so that subclasses can fill the value and price from their own report
            // fields.
            protected set { _currentValue = value; CurrentValueDesc.Set(value); }
        }

        public double? CurrentPrice
        {
            get => _currentPrice;
            protected set { _currentPrice = value; CurrentPriceDesc.Set(value); }
        }

        public string Isin { get; }
        public Market Market { get; }

        /// <summary>
        /// Null when no symbol data is known, and IsOnStock mirrors that.
        /// </summary>
        public Symbol Symbol { get; private set; }

        public PositionReportId ReportId { get; }


        //UI
        //reprezentuje czy wiersz jest rozwinięty - Z31 ARROW_UP_DOWN
        public readonly SharedValue<bool> Expanded = new SharedValue<bool>();
        public readonly SharedValue<bool> IsOnStock = new SharedValue<bool>(); //instrument znaleziony w quote. Pojedyncze aktywa mogą nie odnaleźć swoich działających symboli.

        public readonly SharedFieldValue AmountDesc = new SharedFieldValue(0);
        public readonly SharedFieldValue CurrentValueDesc = new SharedFieldValue(NorsavanDataHelper.DefaultPrec);
        public readonly SharedFieldValue CurrentPriceDesc = new SharedFieldValue(NorsavanDataHelper.DefaultPrec);

        public readonly SharedString AssetNameDesc = new SharedString();
        public readonly SharedString AssetNameLongDesc = new SharedString();

        //konstruktor
        protected PaperItem()
        {
            
        }

        public PaperItem(PaperItemParam param)
        {
            var report = param.Report;
            //identyfikator
            ReportId = report.ReportId;
            Isin = report.Isin;
            Market = report.Market;

            _showSymbolLongName = param.ShowSymbolLongName;
            _fixAssetName = report.SymbolShortName;
            _fixAssetNameLong = report.SymbolLongName;

            // Amounts are shown with zero decimal places.
            AmountDesc.UpdatePrecission(0, false);

            // This runs after the flag and the report names above are stored, because the name is
            // computed from them when no symbol is given.
            UpdateSymbol(param.Symbol);
            // Resolves to the private single-argument overload, so only the amount is set here.
            UpdateData(report);
        }

        #region IDataReceiver implementation ....

        public void OnSessionChanged(DateTime date)
        {
            //not needed
        }

        public void OnRecord(ref Record record)
        {
            //not needed
        }

        public virtual void OnCurrentState(ref CurrentState currentState)
        {
            //not needed
        }

        public void OnOffersLine(ref OffersLines offersLines)
        {
            //not needed
        }

        public void OnSynchroniaztion(Synchronization synchronization)
        {
            //not needed
        }

        public void OnSynchronizationStep(int step)
        {
            //not needed
        }

        public void OnLastTransaction(LatestTransactions.LastTransaction[] transactions)
        {
            //not needed
        }

        public void OnHistory(History history)
        {
            //not needed
        }

        public void OnDataOperations(DataOperations historyOperations)
        {
            //not needed
        }

        public virtual void OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties)
        {
            // Symbol data can arrive after construction; updating it switches the name from the
            // report fallback to the symbol names and marks the item as on stock.
            UpdateSymbol(symbolData);
            CurrentPriceDesc.UpdatePrecission(symbolProperties.Precision, symbolProperties.MaxPrecision, true);
        }

        public void UpdateSymbol(Symbol symbol)
        {
            Symbol = symbol;

            IsOnStock.Value = Symbol != null;
            SetAssetName(Symbol, _showSymbolLongName);
        }

        public void UpdateShowLongName(bool showLongName)
        {
            _showSymbolLongName = showLongName;
            SetAssetName(Symbol, _showSymbolLongName);
        }

        #endregion

        //porównuje obiekty PaperItem po Aktywo - imieniu instrumentu
        public int CompareTo(PaperItem item)
        {
            // string.Compare uses culture-sensitive ordering, and a null AssetName sorts before
            // any non-null one.
            return string.Compare(AssetName, item.AssetName);
        }

        public virtual void UpdateData(PositionReport report, bool isCurrencPrice, ValuationCurrencyType valuationCurrency, bool showLongName)
        {
            // The flag is updated and the name recomputed from the current symbol before the
            // amount is refreshed.
            UpdateShowLongName(showLongName);
            UpdateData(report);
        }

        public virtual void UpdateData(bool isCurrencPrice, ValuationCurrencyType valuationCurrency)
        {
        }

        public virtual void UpdateSummaryData(PaperSummaryItem summaryItem)
        {
            //type-specific method!!!
        }

        public virtual void UpdateShareInWallet(double totalValue)
        {
            //type-specific method!!!
        }

        protected int GetAveragePricePrecisionNormalized(int precision)
        {
            // Clamps the precision to the range from DefaultPrec to GetAvgPricePrec, so a value
            // below the lower bound returns DefaultPrec.
            if (precision < NorsavanDataHelper.DefaultPrec)
                return NorsavanDataHelper.DefaultPrec;

            if (precision > NorsavanDataHelper.GetAvgPricePrec)
                return NorsavanDataHelper.GetAvgPricePrec;

            return precision;
        }

        private void UpdateData(PositionReport report)
        {
            //dane
            Amount = report.B110 ?? 0;
        }

        private void SetAssetName(Symbol symbol, bool showLongName)
        {
            if (symbol != null)
            {
                // For GPW instruments, the long name can replace the short one as the main name
                // and the second line is left empty; for other markets the long name goes on the
                // second line.
                var isGpwMarket = SymbolsTools.IsFromGpw(symbol.Market);
                AssetName = isGpwMarket && showLongName ? symbol.LongName : symbol.ShortName;
                AssetNameLong = isGpwMarket ? string.Empty : symbol.LongName;
            }
            else
            {
                var isGpwMarket = SymbolsTools.IsFromGpw(Market);
                // Without symbol data the report's names are used; on the short-name path, the
                // ISIN replaces a missing short name.
                AssetName = isGpwMarket && showLongName ? _fixAssetNameLong : _fixAssetName ?? Isin; //Z193 ASSET_USE_ISIN
                AssetNameLong = isGpwMarket ? string.Empty : _fixAssetNameLong;
            }
        }
    } 
}

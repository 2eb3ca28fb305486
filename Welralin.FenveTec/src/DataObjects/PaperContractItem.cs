/*
 * Extends a portfolio position with contract data: an average buy price taken from the report and
 * a per-unit profit or loss derived from it and the current price. Each value is copied into a
 * display field. Every update first copies the report values and then recalculates, so the derived
 * fields always follow the latest report.
 */
using Welralin.CommonUi.DataObjects;
using ElteVex.Provider;
using EvroMex.MessagesReceived;
using Welralin.FenveTec.Logic;

namespace Welralin.FenveTec.DataObjects
{
    //------------
    // KONTRAKTY
    //------------
    public class PaperContractItem : PaperItem
    {
        /// <summary>
        /// Raw report value, which is only exposed through CurrentAvgBuyPrice after validation.
        /// </summary>
        private double? _avgBuyPrice;
        private double? _profitLostOnContract;

        private double? _currentAvgBuyPrice;

        public double? ProfitLostOnContract
        {
            get => _profitLostOnContract;
            set { _profitLostOnContract = value; ProfLossOnContDesc.Set(value); }
        }

        private double? CurrentAvgBuyPrice
        {
            get => _currentAvgBuyPrice;
            set { _currentAvgBuyPrice = value; AvgBuyPriceDesc.Set(value); }
        }

        public readonly SharedFieldValue AvgBuyPriceDesc = new SharedFieldValue(NorsavanDataHelper.DefaultPrec);
        public readonly SharedFieldValue ProfLossOnContDesc = new SharedFieldValue(NorsavanDataHelper.DefaultPrec);

        public PaperContractItem(PaperItemParam param) : base(param)
        {
            // Called after the base constructor, so the shared fields are already set and only the
            // contract values and derived results are added here.
            UpdateData(param.Report);
            RecalculateValues();
        }

        public override void OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties)
        {
            base.OnSymbolProperties(symbolData, symbolProperties);
            // Precision is clamped between DefaultPrec and GetAvgPricePrec, and the profit or loss
            // field uses the same precision as the average price.
            var avgPricePrec = GetAveragePricePrecisionNormalized(symbolProperties.Precision);
            var maxAvgPricePrec = NorsavanDataHelper.GetAvgPricePrec;

            AvgBuyPriceDesc.UpdatePrecission(avgPricePrec, maxAvgPricePrec, true);
            ProfLossOnContDesc.UpdatePrecission(avgPricePrec, maxAvgPricePrec, true);
        }

        public override void UpdateData(PositionReport report, bool isCurrencPrice, ValuationCurrencyType valuationCurrency, bool showLongName)
        {
            base.UpdateData(report, isCurrencPrice, valuationCurrency, showLongName);
            UpdateData(report);
            RecalculateValues();
        }

        private void UpdateData(PositionReport report)
        {
            // A missing value becomes 0, while a missing price stays null and later blocks the
            // profit calculation.
            CurrentValue = report.BVAL ?? 0;
            CurrentPrice = report.ReferencePriceInSettlementCurrency;
            _avgBuyPrice = report.BSCZ;
        }

        private void RecalculateValues()
        {
            CurrentAvgBuyPrice = CalculateAvgBuyPrice();
            CalculateProfitLostData();
        }

        private double? CalculateAvgBuyPrice()
        {
            var avgBuyPrice = _avgBuyPrice;
            // A null, zero or negative average is treated as unknown; for example, 0 gives null.
            return (avgBuyPrice == null || avgBuyPrice <= 0) ? null : avgBuyPrice;
        }

        private void CalculateProfitLostData()
        {
            var amount = Amount; //wyliczona wartoœæ operacji na kontrakcie
            // If either price is unknown, the profit or loss is set to null rather than kept
            // stale.
            if (CurrentPrice != null && CurrentAvgBuyPrice != null && CurrentAvgBuyPrice != 0)
            {
                // The sign depends on Amount. With a price of 110 and an average of 100, a
                // non-negative amount gives 10 and a negative one gives -10.
                ProfitLostOnContract = amount >= 0 ? CurrentPrice - CurrentAvgBuyPrice : CurrentAvgBuyPrice - CurrentPrice; //Z185
            }
            else
                ProfitLostOnContract = null;
        }
    }
}

/*
 * Carries per-symbol settings such as series ids, currency, trading unit, precisions, offer lines,
 * market segment, category and multiplier. Every field is set once in the constructor except the
 * history operations version, which UpdateHistoryOperationVersion can change later.
 */
using Welralin.CommonUi.DataObjects;
using ElteVex.Enums;

namespace ElteVex.Provider
{
    public class SymbolProperties
    {
        private readonly SeriesId[] _recordSeries;
        private readonly Currency _currency;
        private readonly TradingUnit _tradingUnit;
        private readonly string _stepsQuotesId;
        private readonly string _marketGroupCode;
        private int _historyOperationsVersion;
        private readonly int _precision;
        private readonly int _maxPrecision;
        private readonly int _offersLines;
        private readonly MarketSegment _marketSegment;
        private readonly AssetCategory _category;
        private readonly double _multiplier;
        public SeriesId[] RecordSeries => _recordSeries;
        public Currency Currency => _currency;
        public TradingUnit TradingUnit => _tradingUnit;
        public int Precision => _precision;
        public int MaxPrecision => _maxPrecision;
        public string StepQuotesId => _stepsQuotesId;
        public string MarketGroupCode => _marketGroupCode;
        public int HistoryOperationsVersion => _historyOperationsVersion;
        public int OffersLines => _offersLines;
        public MarketSegment MarketSegment => _marketSegment;
        public AssetCategory Category => _category;
        public double Multiplier => _multiplier;

        /// <summary>
        /// minPrecision is exposed as Precision; recordSeries is kept as the same array instance,
        /// so later changes to that array show through RecordSeries.
        /// </summary>
        public SymbolProperties(SeriesId[] recordSeries, Currency currency, TradingUnit tradingUnit,
            string stepsQuotesId, string marketGroupCode, int historyOperationsVersion,
            int minPrecision, int maxPrecision, int offersLines, MarketSegment segment, AssetCategory category, double multiplier)
        {
            _recordSeries = recordSeries;
            _currency = currency;
            _tradingUnit = tradingUnit;
            _stepsQuotesId = stepsQuotesId;
            _marketGroupCode = marketGroupCode;
            _historyOperationsVersion = historyOperationsVersion;
            _precision = minPrecision;
            _maxPrecision = maxPrecision;
            _offersLines = offersLines;
            _marketSegment = segment;
            _category = category;
            _multiplier = multiplier;
        }

        /// <summary>
        /// Maps a numeric code string to a TradingUnit; "2" and "3" both give percentages, and any
        /// other string, null included, gives Unknow.
        /// </summary>
        public static TradingUnit ParseTradingUnit(string tradingUnit)
        {
            switch (tradingUnit)
            {
                case "1": return TradingUnit.Currency;
                case "2":
                case "3":
                    return TradingUnit.Percentages;
                case "4": return TradingUnit.Points;
                case "5": return TradingUnit.PercentagesPoints;
            }
            return TradingUnit.Unknow;
        }

        /// <summary>
        /// Returns true only when the version actually changed, so callers can react to a change;
        /// passing the current version returns false and leaves the state as it was.
        /// </summary>
        public bool UpdateHistoryOperationVersion(int version)
        {
            if (_historyOperationsVersion != version)
            {
                _historyOperationsVersion = version;
                return true;
            }
            return false;
        }
    }
}

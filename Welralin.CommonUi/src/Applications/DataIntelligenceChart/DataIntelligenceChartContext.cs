using ElteVex.Pointers;

namespace Welralin.CommonUi.Applications.DataIntelligenceChart
{
    public static class DataIntelligenceChartContext
    {
        /// <summary>
        /// The pointer drawn as lines with its last output as a histogram (MACD: line, signal, histogram).
        /// </summary>
        public const PointerType.PointerTypeValue MorasPointType = PointerType.PointerTypeValue.MACD;
    }
}

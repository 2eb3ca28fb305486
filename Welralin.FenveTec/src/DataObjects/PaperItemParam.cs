using ElteVex.Provider;
using EvroMex.MessagesReceived;

namespace Welralin.FenveTec.DataObjects
{
    //paczka danych przekazywana do obiektów typu PaperItem w celu zaktualizowania ich danymi.
    public class PaperItemParam
    {
        /// <summary>
        /// May be null; then the item uses the report's names and shows as not on stock.
        /// </summary>
        public Symbol Symbol { get; set; }
        public PositionReport Report { get; set; }
        public ValuationCurrencyType ValuationType { get; set; }
        public bool IsCurrentPrice { get; set; }
        public bool IsFromMultiCurrencyAccount { get; set; }
        public bool ShowSymbolLongName { get; set; }
    }
}

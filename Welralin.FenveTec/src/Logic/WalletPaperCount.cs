using Welralin.CommonUi.DataObjects;

namespace Welralin.FenveTec.Logic
{
    /// <summary>
    /// Pairs a paper currency with an integer quantity of that paper, as two mutable internal
    /// fields.
    /// </summary>
    struct WalletPaperCount
    {
        internal Currency PaperCurrency;
        internal int PaperQty;
    }
}

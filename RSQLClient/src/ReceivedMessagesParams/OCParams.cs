/*
 * OC message fields: symbol, market and ISIN kept as raw strings, plus a version number.
 */
namespace RSQLClient.ReceivedMessagesParams
{
    internal struct OCParams
    {
        public string SymbolShortName;
        public string Market;
        public string Isin;        
        public int HistoryOperationsVersionId;
    }
}

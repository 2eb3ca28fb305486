/*
 * SG message fields: a market group name with its status, and no single symbol.
 */
using ElteVex.Enums;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct SGParams
    {
        public string MarketGroup;
        public SymbolStatus Status;
    }
}

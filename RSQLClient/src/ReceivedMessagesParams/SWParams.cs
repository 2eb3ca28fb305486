/*
 * SW message fields: symbol, market, status, and whether the status is inherited from the parent
 * group.
 */
using ElteVex;
using ElteVex.Enums;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct SWParams
    {
        public string ShortName;
        public Market Market;
        public SymbolStatus Status;
        public bool InheritStatusFromParentGroup;
    }
}

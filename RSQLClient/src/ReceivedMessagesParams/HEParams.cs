/*
 * HE message fields: only the symbol short name and its market.
 */
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct HEParams
    {
        public string ShortName;
        public Market Market;
    }
}

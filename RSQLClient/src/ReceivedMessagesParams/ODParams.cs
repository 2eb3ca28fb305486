/*
 * OD message fields: symbol, market and one reference value.
 */
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct ODParams
    {
        public string ShortName;
        public Market Market;
        public double Reference;
    }
}

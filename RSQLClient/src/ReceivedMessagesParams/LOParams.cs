/*
 * LO message fields: symbol, market and a single Lop value.
 */
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct LOParams
    {
        public string ShortName;
        public Market Market;
        public double Lop;
    }
}

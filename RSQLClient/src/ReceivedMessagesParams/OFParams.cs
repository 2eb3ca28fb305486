/*
 * OF message fields: symbol, market, a line index and the matching OffersLines Line.
 */
using ElteVex;
using static ElteVex.Containers.OffersLines;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct OFParams
    {
        public string ShortName;
        public Market Market;
        public int OffersLine;
        public Line Line;
    }
}

/*
 * MI message fields: symbol and market, plus two bound pairs, LimitMax/LimitMin and
 * DynamicMax/DynamicMin.
 */
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct MIParams
    {
        public string ShortName;
        public Market Market;
        public double LimitMax;
        public double LimitMin;
        public double DynamicMax;
        public double DynamicMin;
    }
}

/*
 * O2 message fields: symbol, market, daily open, low, high and close, plus total volume and
 * turnover.
 */
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct O2Params
    {
        public string ShortName;
        public Market Market;
        public double DailyOpen;
        public double DailyMin;
        public double DailyMax;
        public double DailyClose;
        public double TotalVolume;
        public double TurnOver;
    }
}

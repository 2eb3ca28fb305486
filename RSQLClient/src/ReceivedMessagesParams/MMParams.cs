/*
 * MM message fields: symbol, market, daily high and low, settlement and reference values.
 */
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct MMParams
    {
        public string ShortName;
        public Market Market;
        public double DailyMax;
        public double DailyMin;
        public double Settlement;
        public double Reference;
    }
}

/*
 * Holds the fields parsed from a T2 trade message. RecordParser and CurrentStateParser use them,
 * and GetTransaction turns one into a last-transaction entry.
 */
using System;

namespace RSQLClient.ReceivedMessagesParams
{
    struct T2Params
    {
        public string ShortName;
        public ElteVex.Market Market;
        public DateTime DateTime;
        public double Value;
        public double Volume;
        public double DailyMax;
        public double DailyMin;
        public double TotalVolume;
        public double TurnOver;
        public double DailyOpen;
        public int TransactionNumber;

        internal ElteVex.Containers.LatestTransactions.LastTransaction GetTransaction()
        {
            // Only the time, value and volume are copied. The totals, daily values and transaction
            // number are left out.
            return new ElteVex.Containers.LatestTransactions.LastTransaction() { RecordTime = this.DateTime, Value = this.Value, Volume = this.Volume };
        }
    }
}

/*
 * Holds the fields parsed from a TR message, which can be turned into a last-transaction entry.
 */
using System;

namespace RSQLClient.ReceivedMessagesParams
{
    struct TRParams
    {
        public string ShortName;
        public ElteVex.Market Market;
        public int RecordType;
        public DateTime DateTime;
        public double Value;
        public double Volume;

        internal ElteVex.Containers.LatestTransactions.LastTransaction GetTransaction()
        {
            // RecordType, ShortName and Market are not carried into the transaction.
            return new ElteVex.Containers.LatestTransactions.LastTransaction() { RecordTime = this.DateTime, Value = this.Value, Volume = this.Volume };
        }
    }
}

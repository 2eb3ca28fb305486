/*
 * Key that identifies history data: market, ISIN, interval and optional date.
 */
using System;

namespace WasClient.History
{
    internal struct IdData
    {
        public string Market;
        public string Isin;
        public int Interval;
        public DateTime? Date;
    }
}

/*
 * HS message fields: symbol, market, record count and session date.
 */
using System;
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct HSParams
    {
        public string ShortName;
        public Market Market;
        public int RecordsCount;
        public DateTime SessionDate;
    }
}

/*
 * M8 message fields: symbol, market, a timestamp, and the Tko and Two values.
 */
using System;
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct M8Params
    {
        public string ShortName;
        public Market Market;
        public DateTime DateTime;
        public double Tko;
        public double Two;
    }
}

/*
 * TI message fields: symbol, market, timestamp, Tko and Two values, total volume and turnover.
 */
using System;
using ElteVex;

namespace RSQLClient.ReceivedMessagesParams
{
    internal struct TIParams
    {
        public string ShortName;
        public Market Market;
        public DateTime DateTime;
        public double Tko;
        public double Two;
        public double TotalVolume;
        public double TurnOver;
    }
}

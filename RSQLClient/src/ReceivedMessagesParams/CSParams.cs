/*
 * Field set for one CS message: symbol identity, prices, volumes, limits, transaction count and
 * status.
 */
using System;
using ElteVex;
using ElteVex.Enums;

namespace RSQLClient.ReceivedMessagesParams
{
    /// <summary>
    /// As a struct it is copied on assignment, so edits to a copy don't reach the original.
    /// </summary>
    internal struct CSParams
    {
        public string ShortName;
        public Market Market;
        /// <summary>
        /// Unlike the other params structs, the time here is nullable, so a record may carry none.
        /// </summary>
        public DateTime? DateTime;
        public double Value;
        public double Volume;
        public double TotalVolume;
        public double TurnOver;
        public double Lop;
        public double Reference;
        public double DailyMax;
        public double DailyMin;
        public double LimitMax;
        public double LimitMin;
        public double SettlementsValue;
        public double DailyOpen;
        public double DailyClose;
        public double Tko;
        public double Two;
        public SymbolStatus SymbolStatus;
        public bool TkoPriority;
        public bool InheritStatusFromParentGroup;
        public double DynamicMax;
        public double DynamicMin;
        public int TransactionsCount;
    }
}

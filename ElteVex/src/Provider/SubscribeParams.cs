using System;
using ElteVex.Enums;
using ElteVex.Interfaces;

namespace ElteVex.Provider
{
    /// <summary>
    /// Subscribe request. AllDataWereSet needs all three parts; CanSubscribe does not need a
    /// receiver, since deserialised chart parameters have none yet. The Create* methods give new
    /// requests for the same symbol, receiver and interval, split into the live part and the
    /// history parts.
    /// </summary>
    public class SubscribeParams
    {
        public IDataReceiver DataReceiver { get; set; }
        public Symbol Symbol { get; set; }
        public SubscribeDataTypeAndInterval SubscribeDataTypeAndInterval { get; set; }
        public bool NeedInfoAboutDataOperation { get; set; }

        public bool AllDataWereSet => (DataReceiver != null) && (Symbol != null) && (SubscribeDataTypeAndInterval != null);

        public bool CanSubscribe()
        {
            return Symbol != null && SubscribeDataTypeAndInterval != null && SubscribeDataTypeAndInterval.IntervalData.IsValid;
        }

        /// <summary>
        /// The live part (everything but history); null when nothing live is asked for.
        /// </summary>
        public SubscribeParams CreateLastSessionSubscription()
        {
            var live = SubscribeDataTypeAndInterval.SubscribeType & ~SubscribeType.History;
            return live == 0 ? null : Copy(live, null);
        }

        public SubscribeParams CreateEodSubscribtion()
        {
            return Copy(SubscribeType.History, null);
        }

        /// <summary>
        /// History of the one day before currentDate.
        /// </summary>
        public SubscribeParams CreatePreviousSessionSubscription(DateTime currentDate)
        {
            return Copy(SubscribeType.History, currentDate.Date.AddDays(-1));
        }

        public UnSubscribeParams CreteUnsubscribe()
        {
            return new UnSubscribeParams { DataReceiver = DataReceiver, Symbol = Symbol };
        }

        private SubscribeParams Copy(SubscribeType subscribeType, DateTime? historyDate)
        {
            var typeAndInterval = SubscribeDataTypeAndInterval.Clone();
            typeAndInterval.SubscribeType = subscribeType;
            typeAndInterval.HistoryDate = historyDate;
            return new SubscribeParams
            {
                DataReceiver = DataReceiver,
                Symbol = Symbol,
                SubscribeDataTypeAndInterval = typeAndInterval,
                NeedInfoAboutDataOperation = NeedInfoAboutDataOperation
            };
        }
    }
}

using System;
using ElteVex.Containers;
using ElteVex.Enums;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

namespace ElteVex.Provider
{
    /// <summary>
    /// What to subscribe (SubscribeType flags) and, for records and history, the interval and how
    /// many days (SessionCount) of history. HistoryDate, when set, asks for that one day only.
    /// A bare SubscribeType converts to this with a single-tick interval and one session.
    /// </summary>
    public class SubscribeDataTypeAndInterval : IXSerializable
    {
        public SubscribeType SubscribeType { get; set; }
        public IntervalData IntervalData { get; set; } = new IntervalData(IntervalData.DefaultInterval, IntervalData.DefaultMultiplicity);
        public int SessionCount { get; set; } = 1;
        public DateTime? HistoryDate { get; set; }

        public bool SubscribeRecords => SubscribeType.HasFlag(SubscribeType.Records);
        public bool SubscribeCurrentState => SubscribeType.HasFlag(SubscribeType.CurrentState);
        public bool SubscribeOffers => SubscribeType.HasFlag(SubscribeType.Offers);
        public bool SubscribeLatestTransactions => SubscribeType.HasFlag(SubscribeType.LatestTransactions);
        public bool SubscribeHistory => SubscribeType.HasFlag(SubscribeType.History);
        public bool SubscribeCurrent => SubscribeRecords || SubscribeCurrentState || SubscribeOffers || SubscribeLatestTransactions;

        public static implicit operator SubscribeDataTypeAndInterval(SubscribeType subscribeType)
        {
            return new SubscribeDataTypeAndInterval { SubscribeType = subscribeType };
        }

        /// <summary>
        /// Live records and state of the current session, single ticks.
        /// </summary>
        public static SubscribeDataTypeAndInterval CreateLastSessionSubscription()
        {
            return SubscribeType.Records | SubscribeType.CurrentState;
        }

        public SubscribeDataTypeAndInterval Clone()
        {
            return (SubscribeDataTypeAndInterval)MemberwiseClone();
        }

        public bool IsSingleTickInterval()
        {
            return IntervalData.IsSingleTickInterval();
        }

        /// <summary>
        /// First day of the SessionCount days that end with sessionDate; false for no days.
        /// A count reaching past the calendar start gives DateTime.MinValue.
        /// </summary>
        public bool GetDateFrom(DateTime sessionDate, out DateTime dateFrom)
        {
            dateFrom = sessionDate.Date;
            if (SessionCount <= 0)
            {
                return false;
            }
            double daysBack = SessionCount - 1;
            dateFrom = daysBack >= (dateFrom - DateTime.MinValue).TotalDays ? DateTime.MinValue : dateFrom.AddDays(-daysBack);
            return true;
        }

        /// <summary>
        /// today minus dayCount days; false when dayCount is not positive.
        /// </summary>
        public static bool GetDateFrom(int dayCount, DateTime today, out DateTime fromDate)
        {
            fromDate = today;
            if (dayCount <= 0)
            {
                return false;
            }
            fromDate = today.AddDays(-dayCount);
            return true;
        }

        void IXSerializable.Serialize(XNode node)
        {
            var serializer = new XSerializer(node);
            serializer.Serialize("SubscribeType", (int)SubscribeType);
            serializer.Serialize("IntervalData", IntervalData);
            serializer.Serialize("SessionCount", SessionCount);
        }

        void IXSerializable.Deserialize(XNode node)
        {
            var serializer = new XSerializer(node);
            SubscribeType = (SubscribeType)serializer.Deserialize<int>("SubscribeType", 0);
            IntervalData = serializer.Deserialize<IntervalData>("IntervalData", IntervalData);
            SessionCount = serializer.Deserialize<int>("SessionCount", 1);
        }
    }
}

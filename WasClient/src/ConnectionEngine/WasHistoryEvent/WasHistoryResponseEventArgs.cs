/*
 * Event payload that pairs parsed aggregator data with the identifying header it belongs to.
 */
using System;
using ElteVex.Provider.Aggregator;
using WasClient.History;

namespace WasClient.ConnectionEngine.WasHistoryEvent
{
    internal class WasHistoryResponseEventArgs : EventArgs
    {
        public AggregatorParams Data = null!;
        public IdData Header;
    }
}

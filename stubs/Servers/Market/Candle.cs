// Stand-in servers: a candle that MarketState.History aggregates from trades.
using System;

namespace Servers.Market
{
    public class Candle
    {
        public DateTime Time { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long Volume { get; set; }
        // The open interest (LOP) after the candle's last trade.
        public long Lop { get; set; }
    }
}

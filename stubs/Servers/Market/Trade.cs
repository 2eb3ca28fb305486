// Stand-in servers: one trade of the stand-in market.
using System;

namespace Servers.Market
{
    public class Trade
    {
        public int No { get; set; }
        public DateTime Time { get; set; }
        public double Price { get; set; }
        public long Volume { get; set; }
        // A future's open interest (LOP) after the trade; 0 for other instruments.
        public long Lop { get; set; }
    }
}

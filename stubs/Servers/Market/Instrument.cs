// Stand-in servers: one instrument of the shared stand-in market (loaded from Data/instruments.json).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Servers.Market
{
    public class Instrument
    {
        [JsonProperty("short")] public string Short { get; set; }
        [JsonProperty("isin")] public string Isin { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("market")] public string MarketName { get; set; }
        [JsonProperty("group")] public string Group { get; set; }
        [JsonProperty("kind")] public string Kind { get; set; }
        [JsonProperty("currency")] public string Currency { get; set; }
        [JsonProperty("precision")] public int Precision { get; set; }
        [JsonProperty("price")] public double Reference { get; set; }
        // The order types (FIX 40) that may be legs of a conditional (DDM+) order; none if absent.
        [JsonProperty("legOrderTypes")] public string[] LegOrderTypes { get; set; }

        // Today's session, computed from the trades.
        [JsonIgnore] public double Last { get; internal set; }
        [JsonIgnore] public double Open { get; internal set; }
        [JsonIgnore] public double High { get; internal set; }
        [JsonIgnore] public double Low { get; internal set; }
        [JsonIgnore] public long Volume { get; internal set; }
        [JsonIgnore] public double Turnover { get; internal set; }
        [JsonIgnore] public int TradeNo { get; internal set; }
        [JsonIgnore] public DateTime LastTime { get; internal set; }

        // Every trade, the past sessions and today, oldest first.
        [JsonIgnore] public List<Trade> Trades { get; } = new List<Trade>();

        // The market segment that the clients read: shares and the like trade on the cash market.
        [JsonIgnore] public string Segment => Kind == "index" ? "None" : Kind == "future" ? "Contracted" : "Cash";

        // A future has an open interest (LOP), which its trades change.
        [JsonIgnore] public bool HasLop => Kind == "future";

        public double Round(double price)
        {
            return Math.Round(price, Precision);
        }
    }
}

// Stand-in for the WAS servers: the JSON shapes of the feed (instrument, category, quote data)
// computed from the shared MarketState.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Servers.Market;

namespace Servers.Was
{
    public static class WasJson
    {
        public static long Unix(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        // ISO 8601 with microseconds and the local offset.
        public static string Iso(DateTime time)
        {
            return new DateTimeOffset(time).ToString("yyyy-MM-dd'T'HH:mm:ss.ffffffzzz");
        }

        public static string Code(Instrument instrument)
        {
            return instrument.MarketName + ":" + instrument.Isin;
        }

        // The exchange category letters that the client reads.
        public static string Category(Instrument instrument)
        {
            switch (instrument.Kind)
            {
                case "index": return "I";
                case "future": return "F";
                case "etf": return "T";
                case "bond": return "O";
                default: return "A";
            }
        }

        // The series that trades of a category carry: an index has no volume, a future has an
        // open interest.
        public static string[] Variables(string category)
        {
            switch (category)
            {
                case "I": return new[] { "tradePrice", "tradeTurnover" };
                case "F": return new[] { "tradePrice", "tradeVolume", "tradeTurnover", "openInterest" };
                default: return new[] { "tradePrice", "tradeVolume", "tradeTurnover" };
            }
        }

        public static JObject Instrument(Instrument instrument)
        {
            return new JObject
            {
                ["source"] = instrument.MarketName,
                ["isin"] = instrument.Isin,
                ["act"] = true,
                ["name"] = instrument.Name,
                ["ticker"] = instrument.Short,
                ["curr"] = instrument.Currency,
                ["prec"] = instrument.Precision,
                ["cat"] = Category(instrument),
                ["mult"] = 1,
                ["mic"] = instrument.MarketName,
                ["seg"] = instrument.Segment,
                ["unit"] = 1,
                ["pt"] = new JArray(new JObject { ["min"] = 0, ["max"] = 1e12, ["tick"] = Math.Pow(10, -instrument.Precision), ["precision"] = instrument.Precision })
            };
        }

        // The quote of an instrument now, with the given trades of today's session. Record
        // numbers run from 0 within the session, and lastTradeNo is the last one's number (as
        // the trades carry it), or -1 before the first one. offers is the order book's depth the
        // subscription asked for (none for an index).
        public static JObject Quote(MarketState market, Instrument instrument, IEnumerable<Trade> trades, int offers)
        {
            var quote = new JObject();
            lock (market.SyncRoot)
            {
                bool traded = instrument.TradeNo > 0;
                quote["data1"] = traded ? new JObject { ["r"] = instrument.Reference, ["o"] = instrument.Open } : new JObject { ["r"] = instrument.Reference };
                quote["data3"] = traded
                    ? new JObject
                    {
                        ["t"] = Unix(instrument.LastTime), ["p"] = instrument.Last, ["v"] = instrument.Trades[instrument.Trades.Count - 1].Volume,
                        ["m"] = instrument.Low, ["x"] = instrument.High, ["l"] = instrument.Volume, ["e"] = instrument.Turnover, ["q"] = instrument.TradeNo
                    }
                    : new JObject { ["p"] = instrument.Last };
                quote["lastTradeNo"] = instrument.TradeNo - 1;
            }
            quote["trades"] = new JArray(trades.Select(t => new JObject { ["t"] = Unix(t.Time), ["p"] = t.Price, ["v"] = t.Volume, ["u"] = t.Price * t.Volume, ["n"] = t.No - 1 }));
            quote["status"] = "O";
            if (offers > 0 && instrument.Kind != "index")
            {
                var buy = market.Offers(instrument, true, offers);
                var sell = market.Offers(instrument, false, offers);
                quote["offers"] = new JObject
                {
                    ["ap"] = new JArray(sell.Select(l => l.Price)), ["as"] = new JArray(sell.Select(l => (long)l.Volume)), ["an"] = new JArray(sell.Select(l => l.Orders)),
                    ["bp"] = new JArray(buy.Select(l => l.Price)), ["bs"] = new JArray(buy.Select(l => (long)l.Volume)), ["bn"] = new JArray(buy.Select(l => l.Orders))
                };
            }
            return quote;
        }
    }
}

// Stand-in servers: one alert definition stored by the alerts cloud stand-in (AlertsCloud), and
// the check of its buy and sell conditions against a trade of the stand-in market and its order
// book.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Market;

namespace Servers.Alerts
{
    public class CloudAlert
    {
        // Kinds as the client numbers them (AlertsModule BuySellItemType): 0 none (inactive side),
        // 2 price, 3/4 the best bid/ask, 5/6 change from the reference (signed/absolute), 7/8 the
        // same in percent, 9 the last trade's volume, 10 the session turnover (the values the
        // editor's hints show). The spread and the other kinds are never met.
        const int KindPrice = 2, KindBid = 3, KindAsk = 4, KindChange = 5, KindChangeAbs = 6, KindPercent = 7, KindPercentAbs = 8, KindVolume = 9, KindTurnover = 10;
        static readonly string[] Sides = { "buy", "sell" };

        // The conditions' state is kept across restarts with the alert (AlertsCloud).
        [JsonProperty] readonly bool[] _met = new bool[2];
        // Until the first event only this side (0 buy, 1 sell) may fire; -1 either.
        [JsonProperty] int _firstSide = -1;

        public int Id { get; }
        public string Login { get; }
        [JsonProperty] public DateTime Created { get; private set; }
        public JObject Data { get; private set; }
        [JsonProperty] public bool Finished { get; private set; }

        public CloudAlert(int id, string login, JObject data)
        {
            Id = id;
            Login = login;
            Created = DateTime.UtcNow;
            Set(data);
        }

        public string Isin => (string)Data["isin"];

        // Takes the client's fields; the conditions start again (start_from_side 0 buy, 1 sell
        // first; 2 both and 3 "continue" either).
        public void Set(JObject data)
        {
            Data = data;
            int start = (int?)data["start_from_side"] ?? 2;
            _firstSide = start == 0 || start == 1 ? start : -1;
            _met[0] = _met[1] = false;
            Finished = false;
        }

        // The side (0 buy, 1 sell) whose condition has just become true on this trade and the book's
        // best bid and ask after it (none without a book), with the value compared, or -1. A once
        // alert is finished by its first event.
        public int Check(Instrument instrument, Trade trade, double? bid, double? ask, out double value)
        {
            value = 0;
            int fired = -1;
            for (int side = 0; side < 2; side++)
            {
                double? current = Value((int?)Data[Sides[side] + "_item_type"] ?? 0, instrument, trade, bid, ask);
                bool met = current.HasValue && Compare(current.Value, (int?)Data[Sides[side] + "_operator"] ?? -1, (double?)Data[Sides[side] + "_value"] ?? 0);
                if (met && !_met[side] && fired < 0 && (_firstSide < 0 || _firstSide == side))
                {
                    fired = side;
                    value = current.Value;
                }
                _met[side] = met;
            }
            if (fired >= 0)
            {
                _firstSide = -1;
                Finished = ((int?)Data["once"] ?? 0) == 1;
            }
            return fired;
        }

        public JObject ToJson()
        {
            var json = (JObject)Data.DeepClone();
            json["id"] = Id;
            json["dt_crt"] = new DateTimeOffset(Created).ToUnixTimeSeconds();
            json["status"] = 1;
            // As the client reads it: 3 active, 1 ended (listed, not editable), 2 deleted (left out
            // of its cache; this cloud forgets a deleted alert instead).
            json["status2"] = Finished ? 1 : 3;
            return json;
        }

        static double? Value(int kind, Instrument instrument, Trade trade, double? bid, double? ask)
        {
            double change = trade.Price - instrument.Reference;
            double percent = instrument.Reference == 0 ? 0 : change / instrument.Reference * 100;
            switch (kind)
            {
                case KindPrice: return trade.Price;
                case KindBid: return bid;
                case KindAsk: return ask;
                case KindChange: return change;
                case KindChangeAbs: return Math.Abs(change);
                case KindPercent: return percent;
                case KindPercentAbs: return Math.Abs(percent);
                case KindVolume: return trade.Volume;
                case KindTurnover: return instrument.Turnover;
                default: return null;
            }
        }

        // Operators as the client numbers them: < > <= >= = <>.
        static bool Compare(double current, int op, double limit)
        {
            bool equal = Math.Abs(current - limit) < 1e-9;
            switch (op)
            {
                case 0: return current < limit && !equal;
                case 1: return current > limit && !equal;
                case 2: return current < limit || equal;
                case 3: return current > limit || equal;
                case 4: return equal;
                case 5: return !equal;
                default: return false;
            }
        }
    }
}

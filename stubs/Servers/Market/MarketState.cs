// Stand-in servers: the market that every stand-in server shares. Instruments come from
// Data/instruments.json; past sessions are generated once from a seeded walk that ends at the
// file's price; while running, each tick makes one trade a instrument, and orders of the
// trading stand-in trade through Execute. Quotes, history and a future's open interest (LOP) are
// computed from these trades, the order book from the last trade and the users' resting orders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace Servers.Market
{
    public class MarketState
    {
        public const int PastSessions = 30;

        readonly object _lock = new object();
        readonly Random _random;
        Timer _timer;

        public static string DataDir => Path.Combine(AppContext.BaseDirectory, "Data");

        public List<Instrument> Instruments { get; }

        public DateTime SessionDate { get; private set; }

        public event Action<Instrument, Trade> Traded;

        public object SyncRoot => _lock;

        public MarketState(List<Instrument> instruments, int seed)
        {
            Instruments = instruments;
            _random = new Random(seed);
            SessionDate = DateTime.Today;
            foreach (var instrument in Instruments)
            {
                GeneratePast(instrument, new Random(seed ^ instrument.Isin.Aggregate(0, (hash, c) => hash * 31 + c)));
            }
        }

        public static MarketState Load(string dataDir = null, int seed = 7)
        {
            string path = Path.Combine(dataDir ?? DataDir, "instruments.json");
            var list = JsonConvert.DeserializeObject<List<Instrument>>(File.ReadAllText(path));
            return new MarketState(list, seed);
        }

        public Instrument Find(string shortOrIsin)
        {
            return Instruments.FirstOrDefault(i => string.Equals(i.Short, shortOrIsin, StringComparison.OrdinalIgnoreCase)
                || string.Equals(i.Isin, shortOrIsin, StringComparison.OrdinalIgnoreCase));
        }

        public Instrument Find(string shortOrIsin, string market)
        {
            return Instruments.FirstOrDefault(i => (string.Equals(i.Short, shortOrIsin, StringComparison.OrdinalIgnoreCase)
                || string.Equals(i.Isin, shortOrIsin, StringComparison.OrdinalIgnoreCase))
                && string.Equals(i.MarketName, market, StringComparison.OrdinalIgnoreCase));
        }

        public void Start(TimeSpan period)
        {
            _timer = new Timer(_ => Tick(), null, period, period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        // One trade a instrument, a small step of the walk from its last price.
        public void Tick()
        {
            foreach (var instrument in Instruments)
            {
                double step;
                long volume;
                lock (_lock)
                {
                    step = (_random.NextDouble() - 0.5) * 0.004;
                    volume = 1 + _random.Next(50);
                }
                Execute(instrument, instrument.Last * (1 + step), volume);
            }
        }

        // A trade at the given price: updates the session, stores it and tells the servers.
        public Trade Execute(Instrument instrument, double price, long volume)
        {
            Trade trade;
            lock (_lock)
            {
                price = instrument.Round(price);
                if (price <= 0)
                {
                    price = instrument.Last;
                }
                trade = new Trade { No = instrument.TradeNo + 1, Time = DateTime.Now, Price = price, Volume = volume };
                Apply(instrument, trade);
            }
            Traded?.Invoke(instrument, trade);
            return trade;
        }

        // The resting limit orders of the trading stand-in's users (side, price, quantity left),
        // which the order book shows beside the market's own; null without a trading stand-in.
        public Func<Instrument, IEnumerable<(bool Buy, double Price, double Quantity)>> UserOrders { get; set; }

        // One side of the order book, best level first: the market's own resting orders, the
        // n-th n steps (0.1 % of the price, at least a tick) from the last price for n times the
        // last trade's volume, and the users' resting orders at their prices; a level is its
        // price, volume and number of orders. An index has no book: none.
        public List<(double Price, double Volume, int Orders)> Offers(Instrument instrument, bool buy, int levels)
        {
            if (instrument.Kind == "index")
            {
                return new List<(double, double, int)>();
            }
            var orders = new List<(double Price, double Volume)>();
            lock (_lock)
            {
                double step = Math.Max(Math.Pow(10, -instrument.Precision), instrument.Round(instrument.Last * 0.001));
                long volume = Math.Max(1, instrument.Trades.LastOrDefault()?.Volume ?? 1);
                for (int n = 1; n <= levels; n++)
                {
                    orders.Add((instrument.Round(instrument.Last + (buy ? -n : n) * step), n * volume));
                }
            }
            foreach (var order in UserOrders?.Invoke(instrument) ?? new (bool, double, double)[0])
            {
                if (order.Buy == buy)
                {
                    orders.Add((instrument.Round(order.Price), order.Quantity));
                }
            }
            return orders.GroupBy(o => o.Price).Select(g => (g.Key, g.Sum(o => o.Volume), g.Count()))
                .OrderBy(l => buy ? -l.Key : l.Key).Take(levels).ToList();
        }

        public List<Trade> TodayTrades(Instrument instrument)
        {
            lock (_lock)
            {
                return instrument.Trades.Where(t => t.Time.Date == SessionDate).ToList();
            }
        }

        // Candles of intervalMinutes (1440 = a session) from the trades in [from, to] (dates,
        // inclusive); intervalMinutes 0 gives one candle a trade.
        public List<Candle> History(Instrument instrument, int intervalMinutes, DateTime from, DateTime to)
        {
            List<Trade> trades;
            lock (_lock)
            {
                trades = instrument.Trades.Where(t => t.Time.Date >= from.Date && t.Time.Date <= to.Date).ToList();
            }
            var candles = new List<Candle>();
            Candle current = null;
            foreach (var trade in trades)
            {
                DateTime start = BucketStart(trade.Time, intervalMinutes);
                if (current == null || current.Time != start || intervalMinutes == 0)
                {
                    current = new Candle { Time = start, Open = trade.Price, High = trade.Price, Low = trade.Price };
                    candles.Add(current);
                }
                current.High = Math.Max(current.High, trade.Price);
                current.Low = Math.Min(current.Low, trade.Price);
                current.Close = trade.Price;
                current.Volume += trade.Volume;
                current.Lop = trade.Lop;
            }
            return candles;
        }

        static DateTime BucketStart(DateTime time, int intervalMinutes)
        {
            if (intervalMinutes <= 0)
            {
                return time;
            }
            if (intervalMinutes >= 1440)
            {
                return time.Date;
            }
            int minutes = (int)time.TimeOfDay.TotalMinutes / intervalMinutes * intervalMinutes;
            return time.Date.AddMinutes(minutes);
        }

        void Apply(Instrument instrument, Trade trade)
        {
            if (instrument.TradeNo == 0 || instrument.LastTime.Date != trade.Time.Date)
            {
                instrument.Open = trade.Price;
                instrument.High = trade.Price;
                instrument.Low = trade.Price;
                instrument.Volume = 0;
                instrument.Turnover = 0;
            }
            instrument.TradeNo = trade.No;
            instrument.Last = trade.Price;
            instrument.LastTime = trade.Time;
            instrument.High = Math.Max(instrument.High, trade.Price);
            instrument.Low = Math.Min(instrument.Low, trade.Price);
            instrument.Volume += trade.Volume;
            instrument.Turnover += trade.Price * trade.Volume;
            SetLop(instrument, trade);
            instrument.Trades.Add(trade);
        }

        // A future's trade changes its open interest (LOP): one above the last trade's price opens
        // its volume, one below closes as much of it as is open, one at that price changes none.
        static void SetLop(Instrument instrument, Trade trade)
        {
            if (instrument.HasLop)
            {
                var last = instrument.Trades.LastOrDefault();
                trade.Lop = Math.Max(0, (last?.Lop ?? 0) + Math.Sign(trade.Price - (last?.Price ?? 0)) * trade.Volume);
            }
        }

        // Past sessions, half-hourly trades from 9:00 to 17:00, walking back from the file's
        // price so that the last past close is the reference of today's session.
        void GeneratePast(Instrument instrument, Random random)
        {
            var prices = new List<double>();
            double price = instrument.Reference;
            int perDay = 17;
            int count = PastSessions * perDay;
            for (int n = 0; n < count; n++)
            {
                prices.Add(price);
                price = price * (1 + (random.NextDouble() - 0.5) * 0.01);
            }
            prices.Reverse();
            int index = 0;
            DateTime day = SessionDate;
            var days = new List<DateTime>();
            while (days.Count < PastSessions)
            {
                day = day.AddDays(-1);
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                {
                    days.Insert(0, day);
                }
            }
            int no = 0;
            foreach (var d in days)
            {
                for (int k = 0; k < perDay; k++)
                {
                    var trade = new Trade { No = ++no, Time = d.AddHours(9).AddMinutes(30 * k), Price = instrument.Round(prices[index++]), Volume = 10 + random.Next(500) };
                    SetLop(instrument, trade);
                    instrument.Trades.Add(trade);
                }
            }
            instrument.Reference = instrument.Trades[instrument.Trades.Count - 1].Price;
            instrument.Last = instrument.Reference;
            instrument.Open = instrument.High = instrument.Low = instrument.Reference;
            instrument.TradeNo = 0;
        }
    }
}

// Stand-in servers: one client connection of the RSQL quote server. Logs the client in (AH with
// login/password or activation number, SH with a token the trading stand-in issued), sends the
// symbol list, the session dates and the history host, then current state (CS), the last trades
// (TR), the order book (OF) and trades (T2/T3) as MarketState makes them, record synchronisation (HS/HY/HE) and missed trades (SA), and answers
// heartbeats, and the session statistics (S2/SS) from MarketState while the client asks for them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Servers.Market;
using Servers.Users;

namespace Servers.Rsql
{
    public class RsqlQuoteSession
    {
        readonly RsqlServer _server;
        readonly TcpClient _client;
        readonly NetworkStream _stream;
        const int OfferLines = 5;
        const int TradeLines = 5;

        static readonly object LogoutIdLock = new object();
        static int _lastLogoutId;

        readonly HashSet<Instrument> _subscribed = new HashSet<Instrument>();
        string _clientListId;
        bool _fullStatistics, _cutStatistics;

        public User User { get; private set; }

        public RsqlQuoteSession(RsqlServer server, TcpClient client)
        {
            _server = server;
            _client = client;
            _stream = client.GetStream();
        }

        public void Run()
        {
            _server.Add(this);
            try
            {
                byte[] request;
                while ((request = RsqlFraming.ReadRequest(_stream)) != null)
                {
                    Handle(request);
                }
            }
            finally
            {
                _server.Remove(this);
            }
        }

        public void Send(byte[] frame)
        {
            try
            {
                lock (_stream)
                {
                    _stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                _client.Close();
            }
        }

        void Handle(byte[] request)
        {
            string text = Encoding.Latin1.GetString(request);
            if (text.StartsWith("HB"))
            {
                Send(RsqlFraming.Plain("HB", ""));
            }
            else if (text.StartsWith("LD,"))
            {
                _clientListId = text.Substring(3);
            }
            else if (text.StartsWith("AH,"))
            {
                LoginAh(text.Split(','));
            }
            else if (text.StartsWith("SH"))
            {
                // "SH,0001,<env>,<token>" or "SH40010,<env>,<token>".
                int fields = text.StartsWith("SH,") ? 3 : 2;
                int start = 0;
                for (int n = 0; n < fields && start >= 0; n++)
                {
                    start = text.IndexOf(',', start) + 1;
                }
                Login(start > 0 ? _server.Users.FromToken(text.Substring(start)) : null);
            }
            else if (User != null)
            {
                HandleLoggedIn(text);
            }
        }

        void HandleLoggedIn(string text)
        {
            string[] f = text.Substring(2).TrimStart(',').Split(',');
            // "S+<short>,<market>", "S-…", "HY,<short>,0,<market>", "SA<short>,<from>,<market>,<date>".
            Instrument instrument = f.Length >= 2 ? _server.Market.Find(f[0], f.Length == 2 ? f[1] : f[2]) : null;
            if (text == "S200" || text == "S300" || text == "SS00" || text == "S400")
            {
                // S200/S300: the full statistics (S2) on/off; SS00/S400: the index's (SS) on/off.
                if (text == "S200" || text == "S300")
                    _fullStatistics = text == "S200";
                else
                    _cutStatistics = text == "SS00";
                SendStatistics();
            }
            else if (text.StartsWith("S+") && instrument != null)
            {
                lock (_subscribed)
                {
                    _subscribed.Add(instrument);
                }
                Send(RsqlFraming.Single("CS", CurrentState(instrument)));
                SendLastTrades(instrument);
                SendOffers(instrument);
            }
            else if (text.StartsWith("S-") && instrument != null)
            {
                lock (_subscribed)
                {
                    _subscribed.Remove(instrument);
                }
            }
            else if (text.StartsWith("HY,") && instrument != null)
            {
                Synchronize(instrument);
            }
            else if (text.StartsWith("SA") && instrument != null)
            {
                int from = int.Parse(f[1], CultureInfo.InvariantCulture);
                foreach (var trade in _server.Market.TodayTrades(instrument).Where(t => t.No >= from))
                {
                    Send(TradeMessage(instrument, trade));
                }
            }
        }

        // Login and password come as "$$" and three digits a char (char code - 25); a test user
        // (the branding's demo login) may also be known by its activation number.
        void LoginAh(string[] f)
        {
            if (f.Length < 4)
            {
                Login(null);
                return;
            }
            string login = Decrypt(f[1]), password = Decrypt(f[2]);
            Login(_server.Users.Check(login, password) ?? _server.Users.FindByActivation(f[3]));
        }

        // The seconds since 1970, or one more than the last id where that is not more: the ids
        // only grow, across restarts too, as the client shows only an id it has not kept.
        static int NextLogoutId()
        {
            lock (LogoutIdLock)
            {
                return _lastLogoutId = Math.Max(_lastLogoutId + 1, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            }
        }

        static string Decrypt(string value)
        {
            var text = new StringBuilder();
            string digits = value.StartsWith("$$") ? value.Substring(2) : value;
            for (int i = 0; i + 3 <= digits.Length; i += 3)
            {
                text.Append((char)(int.Parse(digits.Substring(i, 3), CultureInfo.InvariantCulture) + 25));
            }
            return text.ToString();
        }

        void Login(User user)
        {
            string today = _server.Market.SessionDate.ToString("yyyyMMdd");
            if (user == null)
            {
                Send(RsqlFraming.Plain("AH", ",0,Nieprawidłowy login lub hasło##Spróbuj ponownie," + today));
                return;
            }
            // A second login of the same user ends the older session (a repeated logon on this
            // session is not another place).
            foreach (var other in _server.Sessions(user.Login).Where(s => s != this))
            {
                other.Send(RsqlFraming.Plain("KO", ",Zostałeś wylogowany##Zalogowano się w innym miejscu"));
                other.User = null;
            }
            User = user;
            // The GPW instruments: the foreign ones are the WAS stand-in's.
            var instruments = _server.Market.Instruments.Where(i => i.MarketName == "GPW").ToList();
            var frames = new List<byte[]>
            {
                RsqlFraming.Plain("AH", ",1,," + today),
                RsqlFraming.Plain("IP", Fields(_server.HistoryHost, "x", "x", _server.CloudBaseUrl))
            };
            foreach (var market in instruments.Select(i => i.MarketName).Distinct())
            {
                frames.Add(RsqlFraming.Plain("ST", Fields(market, today)));
            }
            foreach (var precision in instruments.Select(i => i.Precision).Distinct())
            {
                frames.Add(RsqlFraming.Plain("KN", Fields("K" + precision, "0", "N", RsqlFraming.Number(Math.Pow(10, -precision)))));
            }
            string listId = "L" + instruments.Count + "-" + string.Join("", instruments.Select(i => i.Short)).Aggregate(0, (hash, c) => hash * 31 + c).ToString("x8");
            if (listId == _clientListId)
            {
                frames.Add(RsqlFraming.Plain("LB", ""));
            }
            else
            {
                var list = new List<byte[]> { RsqlFraming.Plain("LS", Fields(instruments.Count.ToString(CultureInfo.InvariantCulture), listId)) };
                list.AddRange(instruments.Select(i => RsqlFraming.Plain("0L", SymbolLine(i))));
                list.Add(RsqlFraming.Plain("LE", ""));
                frames.Add(RsqlFraming.Many(list.ToArray()));
            }
            // The user's notices (Data/users.json), each with its id after the text; a forced logout
            // is a new event at each login, with a new id.
            foreach (var notice in user.Notices)
            {
                frames.Add(RsqlFraming.Plain("KO", "," + notice.Value + "##" + (notice.Value.StartsWith("Zostałeś wylogowany") ? NextLogoutId() : notice.Key)));
            }
            frames.ForEach(Send);
        }

        // 0L: 1 short, 2 ISIN, 3 group, 4 name, 5 market, 7/8 rounding (1/1 the derivatives' group,
        // whose records have LOP), 10 currency, 11 precision, 13 multiplier, 14 category, 20 trading
        // unit, 21 segment, 22 steps id, 23 operations version, 24 session decimals.
        static string SymbolLine(Instrument i)
        {
            string category = i.Kind == "index" ? "I" : i.Kind == "future" ? "F" : i.Kind == "etf" ? "T" : i.Kind == "bond" ? "O" : "A";
            string precision = i.Precision.ToString(CultureInfo.InvariantCulture), round = i.HasLop ? "1" : "0";
            return Fields(i.Short, i.Isin, i.Group, i.Name, i.MarketName, "x", round, round, "x", i.Currency, precision, "x", "1",
                category, "x", "x", "x", "x", "x", i.Kind == "index" || i.Kind == "future" ? "4" : "1", i.Segment, "K" + precision, "0", precision);
        }

        // CS: 1 short, 3 time, 4 date, 5 value, 6 volume, 7 total volume, 8 turnover, 9 LOP,
        // 10 open, 11 reference, 12 max, 13 min, 14 TKO, 15/16 limits, 17 settlement, 19 close,
        // 20 market, 21 TKO priority, 22 TWO, 23 status, 24 inherit, 25/26 dynamic limits,
        // 27 transaction count; LOP only for futures.
        string CurrentState(Instrument i)
        {
            var today = _server.Market.TodayTrades(i);
            lock (_server.Market.SyncRoot)
            {
                var last = today.LastOrDefault();
                string Trade(Func<string> value) => last == null ? "x" : value();
                return Fields(i.Short, "x", Trade(() => last.Time.ToString("HHmmss")), Trade(() => last.Time.ToString("yyyyMMdd")),
                    Trade(() => RsqlFraming.Number(last.Price)), Trade(() => last.Volume.ToString(CultureInfo.InvariantCulture)),
                    Trade(() => i.Volume.ToString(CultureInfo.InvariantCulture)), Trade(() => RsqlFraming.Number(i.Turnover)),
                    i.HasLop ? i.Trades.Last().Lop.ToString(CultureInfo.InvariantCulture) : "x",
                    Trade(() => RsqlFraming.Number(i.Open)), RsqlFraming.Number(i.Reference), Trade(() => RsqlFraming.Number(i.High)),
                    Trade(() => RsqlFraming.Number(i.Low)), "x", "x", "x", "x", "x", "x", i.MarketName, "0", "x", "O", "0", "x", "x",
                    today.Count.ToString(CultureInfo.InvariantCulture));
            }
        }

        // HS, then HY a trade of today (2 number, 3 time, 4 date, 5 value, 6 volume, 7 LOP, empty but
        // for futures), then HE.
        void Synchronize(Instrument i)
        {
            var trades = _server.Market.TodayTrades(i);
            var frames = new List<byte[]> { RsqlFraming.Plain("HS", Fields(i.Short, trades.Count.ToString(CultureInfo.InvariantCulture), i.MarketName)) };
            frames.AddRange(trades.Select(t => RsqlFraming.Plain("HY", Fields(i.Short, t.No.ToString(CultureInfo.InvariantCulture),
                t.Time.ToString("HHmmss"), t.Time.ToString("yyyyMMdd"), RsqlFraming.Number(t.Price), t.Volume.ToString(CultureInfo.InvariantCulture),
                i.HasLop ? t.Lop.ToString(CultureInfo.InvariantCulture) : "", "x"))));
            frames.Add(RsqlFraming.Plain("HE", Fields(i.Short, i.MarketName)));
            Send(RsqlFraming.Many(frames.ToArray()));
        }

        internal void OnTraded(Instrument instrument, Trade trade)
        {
            bool subscribed;
            lock (_subscribed)
            {
                subscribed = _subscribed.Contains(instrument);
            }
            if (User != null && subscribed)
            {
                Send(TradeMessage(instrument, trade));
                SendOffers(instrument);
            }
            if (User != null && instrument.MarketName == "GPW")
            {
                SendStatistics();
            }
        }

        // S2: 1 block count N; the falling, rising and unchanged shares (2-5, 6-9, 10-13: count,
        // turnover, volume, transactions); then N blocks of four shares, the b-th biggest rise,
        // fall, turnover and transaction count, each 6 fields: short, change %, turnover, volume,
        // transactions, value ("x" where there is none). SS: 1 index, 2 date, 3 time, 4 value,
        // 5 change %.
        void SendStatistics()
        {
            string Int(long value) => value.ToString(CultureInfo.InvariantCulture);
            double Change(Instrument i) => i.Reference == 0 ? 0 : Math.Round((i.Last - i.Reference) / i.Reference * 100, 2);
            var frames = new List<byte[]>();
            lock (_server.Market.SyncRoot)
            {
                var gpw = _server.Market.Instruments.Where(i => i.MarketName == "GPW").ToList();
                if (_fullStatistics)
                {
                    var shares = gpw.Where(i => i.Kind == "stock").Select(i => (I: i, Change: Change(i), Trades: _server.Market.TodayTrades(i).Count)).ToList();
                    var rises = shares.Where(s => s.Change > 0).OrderByDescending(s => s.Change).ToList();
                    var falls = shares.Where(s => s.Change < 0).OrderBy(s => s.Change).ToList();
                    var unchanged = shares.Where(s => s.Change == 0).ToList();
                    var traded = shares.Where(s => s.Trades > 0).ToList();
                    var rankings = new[] { rises, falls, traded.OrderByDescending(s => s.I.Turnover).ToList(), traded.OrderByDescending(s => s.Trades).ToList() };
                    int blocks = Math.Min(5, rankings.Max(r => r.Count));
                    var fields = new List<string> { Int(blocks) };
                    foreach (var group in new[] { falls, rises, unchanged })
                    {
                        fields.AddRange(new[] { Int(group.Count), RsqlFraming.Number(group.Sum(s => s.I.Turnover)), Int(group.Sum(s => s.I.Volume)), Int(group.Sum(s => s.Trades)) });
                    }
                    for (int b = 0; b < blocks; b++)
                    {
                        foreach (var ranking in rankings)
                        {
                            var s = b < ranking.Count ? ranking[b] : default;
                            fields.AddRange(s.I == null ? Enumerable.Repeat("x", 6) : new[] { s.I.Short, RsqlFraming.Number(s.Change),
                                RsqlFraming.Number(s.I.Turnover), Int(s.I.Volume), Int(s.Trades), RsqlFraming.Number(s.I.Last) });
                        }
                    }
                    frames.Add(RsqlFraming.Plain("S2", Fields(fields.ToArray())));
                }
                var index = gpw.FirstOrDefault(i => i.Kind == "index");
                if (_cutStatistics && index != null)
                {
                    frames.Add(RsqlFraming.Plain("SS", Fields(index.Short, index.LastTime.ToString("yyyyMMdd"), index.LastTime.ToString("HHmmss"),
                        RsqlFraming.Number(index.Last), RsqlFraming.Number(Change(index)))));
                }
            }
            frames.ForEach(Send);
        }

        // TR, today's last trades (up to TradeLines), newest first: 1 short, 2 record (1 the first,
        // 0 one between, 2 the last, 3 the only one), 3 time, 4 value, 5 volume, 6 market.
        void SendLastTrades(Instrument i)
        {
            var trades = _server.Market.TodayTrades(i).TakeLast(TradeLines).Reverse().ToList();
            if (trades.Count == 0)
            {
                return;
            }
            int Record(int n) => trades.Count == 1 ? 3 : n == 0 ? 1 : n == trades.Count - 1 ? 2 : 0;
            var lines = trades.Select((t, n) => RsqlFraming.Plain("TR", Fields(i.Short, Record(n).ToString(CultureInfo.InvariantCulture), t.Time.ToString("HHmmss"),
                RsqlFraming.Number(t.Price), t.Volume.ToString(CultureInfo.InvariantCulture), i.MarketName)));
            Send(RsqlFraming.Many(lines.ToArray()));
        }

        // OF, the order book's first lines (0..OfferLines-1) from the market's book; indexes have
        // none. 1 line, 2 short, 3/4 buy volume and price, 5/6 sell volume and price, 7/8 orders,
        // 9 time, 10 market.
        void SendOffers(Instrument i)
        {
            if (i.Kind == "index")
            {
                return;
            }
            var buy = _server.Market.Offers(i, true, OfferLines);
            var sell = _server.Market.Offers(i, false, OfferLines);
            var lines = new List<byte[]>();
            for (int n = 0; n < OfferLines; n++)
            {
                lines.Add(RsqlFraming.Plain("OF", Fields(n.ToString(CultureInfo.InvariantCulture), i.Short, RsqlFraming.Number(buy[n].Volume),
                    RsqlFraming.Number(buy[n].Price), RsqlFraming.Number(sell[n].Volume), RsqlFraming.Number(sell[n].Price),
                    buy[n].Orders.ToString(CultureInfo.InvariantCulture), sell[n].Orders.ToString(CultureInfo.InvariantCulture), "x", i.MarketName)));
            }
            Send(RsqlFraming.Many(lines.ToArray()));
        }

        // T3 (futures, with LOP): 1 short, 2 time, 3 date, 4 number, 5 value, 6 volume, 7 LOP,
        // 8 total volume, 9 turnover, 10 max, 11 min, 12 open, 13 market, 14 last time.
        // T2: the same without LOP, max and min before the totals, 12 last time, 13 market.
        byte[] TradeMessage(Instrument i, Trade t)
        {
            lock (_server.Market.SyncRoot)
            {
                string time = t.Time.ToString("HHmmss"), date = t.Time.ToString("yyyyMMdd"), no = t.No.ToString(CultureInfo.InvariantCulture);
                string price = RsqlFraming.Number(t.Price), volume = t.Volume.ToString(CultureInfo.InvariantCulture);
                string total = i.Volume.ToString(CultureInfo.InvariantCulture), turnover = RsqlFraming.Number(i.Turnover);
                string max = RsqlFraming.Number(i.High), min = RsqlFraming.Number(i.Low), open = RsqlFraming.Number(i.Open);
                string last = i.LastTime.ToString("HHmmss");
                return i.Kind == "future"
                    ? RsqlFraming.Plain("T3", Fields(i.Short, time, date, no, price, volume, t.Lop.ToString(CultureInfo.InvariantCulture), total, turnover, max, min, open, i.MarketName, last, "x"))
                    : RsqlFraming.Plain("T2", Fields(i.Short, time, date, no, price, volume, max, min, total, turnover, open, last, i.MarketName));
            }
        }

        // Bodies start with a comma: field 0 is empty.
        internal static string Fields(params string[] fields)
        {
            return "," + string.Join(",", fields);
        }
    }
}

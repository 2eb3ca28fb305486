// Stand-in of the trading (Tallelio) server: one client connection. It checks the logon, then
// answers each request from the book's state and passes on the book's reports for the user's
// accounts; a heartbeat goes out every 10 s.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Servers.Market;
using Servers.Users;

namespace Servers.Tallelio
{
    public class TallelioSession
    {
        readonly TcpClient _client;
        readonly X509Certificate2 _certificate;
        readonly TallelioBook _book;
        readonly object _writeLock = new object();
        // Position subscriptions (263=1): account number -> request id (710).
        readonly Dictionary<string, string> _positionSubscriptions = new Dictionary<string, string>();
        // Positions reported by account, instrument and settlement currency, so that a position
        // sold out is reported at 0.
        readonly HashSet<(string, string, string)> _reported = new HashSet<(string, string, string)>();
        SslStream _stream;
        Timer _heartbeat;
        int _sequence;
        static int _lastNoticeId = 900000;

        public User User { get; private set; }

        public event Action Closed;

        public TallelioSession(TcpClient client, X509Certificate2 certificate, TallelioBook book)
        {
            _client = client;
            _certificate = certificate;
            _book = book;
        }

        public void Run()
        {
            try
            {
                _stream = new SslStream(_client.GetStream(), false);
                _stream.AuthenticateAsServer(_certificate);
                var input = new BufferedStream(_stream);
                _book.Report += OnReport;
                _book.AccountChanged += OnAccountChanged;
                _heartbeat = new Timer(_ => Send(new FixMessage("0")), null, 10000, 10000);
                FixMessage message;
                while ((message = FixCodec.Read(input)) != null && Handle(message))
                {
                }
            }
            catch (Exception)
            {
            }
            Close();
        }

        public void Close()
        {
            _book.Report -= OnReport;
            _book.AccountChanged -= OnAccountChanged;
            _heartbeat?.Dispose();
            _client.Close();
            Closed?.Invoke();
        }

        public void Send(FixMessage message)
        {
            SendRaw(null, message);
        }

        // Bytes as they are (a test's malformed message), or the message encoded with the next
        // sequence number.
        public void SendRaw(byte[] bytes, FixMessage message = null)
        {
            lock (_writeLock)
            {
                try
                {
                    _stream.Write(bytes ?? FixCodec.Encode(message, ++_sequence));
                    _stream.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        bool Handle(FixMessage m)
        {
            if (User == null && m.Type != "A" && m.Type != "0" && m.Type != "5")
            {
                Send(new FixMessage("3").Add(45, m.Get(34)).Add(372, m.Type).Add(58, "Not logged on"));
                return true;
            }
            string id = m.Get(923);
            switch (m.Type)
            {
                case "A" when m.Get(464) == "Y": return DemoLogon(m);
                case "A": Logon(m); break;
                case "1": Send(new FixMessage("0").Add(112, m.Get(112))); break;
                case "5": Send(new FixMessage("5").Add(1409, 0)); return false;
                case "D": Reject(m, m.Get(11), _book.Place(User, OrderOf(m, null))); break;
                case "F": CancelReject(m, 1, _book.Cancel(User, m.Get(37), m.Get(11))); break;
                case "G": CancelReject(m, 2, _book.Change(User, m.Get(37), m.Get(11), m.GetDouble(38), Price(m, 44), Price(m, 99))); break;
                case "AB": Multileg(m); break;
                case "AN": Positions(m); break;
                case "U1": TransferData(m); break;
                case "U3": Transfer(m); break;
                case "U4": Credit(m); break;
                case "U6": case "U8": CreditDraw(m); break;
                case "U9": History(m); break;
                case "U11": Financial(m); break;
                case "U14": Calculate(m); break;
                case "U16": SecInfo(m); break;
                case "U19": Notifications(id); break;
                case "U20": break;
                case "U21": PapSearch(m); break;
                case "U22": Pap(m, id); break;
                case "U27": Attachment(m); break;
                case "U29": Information(id, m.Get(10687), m.GetDate(10685) ?? DateTime.Today); break;
                case "U30": Application(m); break;
                case "U31": Send(ApplicationForm(m)); break;
                case "U33": Transactions(m); break;
                case "B": News(m, id); break;
            }
            return true;
        }

        static FixMessage Answer(string type, FixMessage request)
        {
            return new FixMessage(type).Add(923, request.Get(923));
        }

        static double? Price(FixMessage m, int tag)
        {
            return m.Get(tag) == null ? (double?)null : m.GetDouble(tag);
        }

        // Free cash of the account (1) in the settlement currency of the request.
        double Free(FixMessage m)
        {
            var account = _book.FindAccount(User, m.Get(1));
            return account == null ? 0 : _book.FreeCash(account, Settlement(m, account));
        }

        // The settlement currency the request names (120), else the one that the instrument (48)
        // is paid in.
        string Settlement(FixMessage m, UserAccount account)
        {
            return m.Get(120) ?? TallelioBook.CashCurrency(account, _book.Market.Find(m.Get(48) ?? ""));
        }

        // The rates (10724 their count, then each one's code 10725 and rate 10726) of the
        // instrument's currency in the settlement currency that the request names (120), where
        // the two differ.
        FixMessage Rates(FixMessage reply, Instrument instrument, string settlement, params string[] codes)
        {
            if (instrument == null || settlement == null || settlement == instrument.Currency)
            {
                return reply;
            }
            reply.Add(10724, codes.Length);
            foreach (string code in codes)
            {
                reply.Add(10725, code).Add(10726, _book.Rate(code, instrument.Currency, settlement));
            }
            return reply;
        }

        // A demo logon (464=Y) is known by its device (10016). An unregistered device is cut off,
        // which the client takes as the cue to send its registration (name, e-mail, phone and
        // consents; all but the consents required); an incomplete registration is cut off too.
        bool DemoLogon(FixMessage m)
        {
            bool complete = new[] { 10019, 10021, 10023 }.All(tag => !string.IsNullOrWhiteSpace(m.Get(tag))) && (m.Get(10025) ?? m.Get(10027)) != null;
            var user = m.Get(10019) == null ? _book.FindDemo(m.Get(10016))
                : complete ? _book.RegisterDemo(m.Get(10016), m.Get(10019), m.Get(10021), m.Get(10023)) : null;
            if (user != null)
            {
                Logon(m, user);
            }
            return user != null;
        }

        void Logon(FixMessage m, User demo = null)
        {
            string token = m.Get(1402);
            var user = demo ?? (token != null ? _book.Users.FromToken(token) : _book.CheckLogon(m.Get(553), m.Get(554)));
            if (user == null)
            {
                Send(new FixMessage("A").Add(1409, 1).Add(355, "Niepoprawny login lub haslo"));
                return;
            }
            if (m.Get(10032) != null && !_book.BiometricLogins.Contains(user.Login))
            {
                Send(new FixMessage("A").Add(1409, 1).Add(355, "Logowanie biometryczne jest wylaczone"));
                return;
            }
            User = user;
            var reply = new FixMessage("A").Add(1409, 0)
                .Add(1402, Base64(_book.Users.IssueToken(user, "rsql")))
                .Add(1404, _book.Users.IssueToken(user, "tallelio"))
                .Add(10034, Base64(_book.Users.IssueToken(user, "was")))
                .Add(10000, user.Accounts.Count);
            foreach (var account in user.Accounts)
            {
                reply.Add(10001, account.Number).Add(10002, account.Type).Add(10003, "O").Add(10004, "N").Add(10005, "N").Add(10006, "N")
                    .Add(10007, _book.Data.Credits.ContainsKey(account.Number)).Add(10008, 4)
                    .Add(10009, "STM").Add(10009, "ORD").Add(10009, "TRI").Add(10009, "TRE").Add(10009, "INF").Add(10017, false).Add(10036, "PLN");
                account.Currencies.Keys.ToList().ForEach(currency => reply.Add(10036, currency));
            }
            Send(reply);
            foreach (var order in ActiveOrders())
            {
                Send(_book.ReportOf(order, "I"));
            }
            Send(new FixMessage("B").Add(10501, "D").Add(10503, "E"));
            foreach (var item in Messages())
            {
                Send(NewsOf(item, "W", IsRead(item) ? "C" : "N"));
            }
            // The video comments' playlist ids: a U28 list of kind YTB.
            var playlists = new FixMessage("U28").Add(10687, "YTB").Add(10678, _book.Data.YoutubePlaylists.Count);
            _book.Data.YoutubePlaylists.ForEach(id => playlists.Add(10680, id));
            Send(playlists);
            Permissions();
        }

        // The user's permissions from the data (none for a user the data does not list).
        void Permissions()
        {
            var config = new FixMessage("U32");
            lock (_book.SyncRoot)
            {
                if (!_book.Data.Permissions.TryGetValue(User.Login, out var permissions))
                {
                    return;
                }
                foreach (var permission in permissions)
                {
                    config.Add(10712, permission.Key).Add(10714, permission.Value ? "true" : "false");
                }
            }
            Send(config);
        }

        // An application (U30) is confirmed: BMTBIA/BMTBIR switch the user's fingerprint logon on
        // or off, NCBOE switches CBOE quotes on and BMTORFRN foreign orders (for a user with no
        // permissions yet too); both send the permissions again. All are kept across restarts.
        void Application(FixMessage m)
        {
            string type = m.Get(10706);
            lock (_book.SyncRoot)
            {
                if (type == "BMTBIA" || type == "BMTBIR") _book.SetBiometric(User.Login, type == "BMTBIA");
                if (type == "NCBOE" && _book.Data.Permissions.TryGetValue(User.Login, out var permissions)) permissions["BMTQuotationsForeign"] = true;
                if (type == "BMTORFRN")
                {
                    _book.Data.Permissions.TryAdd(User.Login, new Dictionary<string, bool>());
                    _book.Data.Permissions[User.Login]["BMTOrderForeign"] = true;
                }
                _book.Save();
            }
            Send(Answer("U18", m).Add(10600, "L"));
            Send(Decision(m));
            if (type == "NCBOE" || type == "BMTORFRN")
            {
                Permissions();
            }
        }

        static string Base64(string token)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(token));
        }

        List<TallelioOrder> ActiveOrders()
        {
            lock (_book.SyncRoot)
            {
                return _book.Orders.Where(o => o.IsActive && _book.FindAccount(User, o.Account) != null).ToList();
            }
        }

        static TallelioOrder OrderOf(FixMessage m, string ddmType)
        {
            return new TallelioOrder
            {
                ClOrdId = m.Get(11), Account = m.Get(1), Isin = m.Get(48), Side = m.Get(54), Type = m.Get(40), TimeInForce = m.Get(59),
                Quantity = m.GetDouble(38), Price = Price(m, 44), StopPrice = Price(m, 99) ?? Price(m, 10574), TradeDate = m.GetDate(75) ?? DateTime.Today,
                ExpireDate = m.GetDate(432), DdmType = ddmType, Otp = m.Get(10500), Settlement = m.Get(120), Trail = Price(m, 10575), TrailPercent = m.Get(10576) == "P",
            };
        }

        void Reject(FixMessage m, string refId, string error)
        {
            if (error != null)
            {
                Send(new FixMessage("j").Add(372, m.Type).Add(379, refId).Add(380, 0).Add(355, error));
            }
        }

        void CancelReject(FixMessage m, int kind, string error)
        {
            if (error != null)
            {
                Send(new FixMessage("9").Add(11, m.Get(11)).Add(37, m.Get(37)).Add(39, "8").Add(102, 0).Add(434, kind).Add(355, error));
            }
        }

        // A conditional (DDM) order: the main order (Stop: activation 10574, trailing stop: 10575
        // in per cent or not by 10576, OTO/OCO: 99) and its legs (ORO: legs only) rest as one
        // group, one report each (10602 is the part of the group). A leg has its side, quantity
        // (10526), limit (10524, none: PKC), activation (10577 or 10548; 10521=0 take profit) and
        // validity (10580, 10579); the OTO and OCO legs wait for the main order to fill.
        void Multileg(FixMessage m)
        {
            var parts = m.Get(10608) switch { "S" => new[] { "A" }, "T" => new[] { "B" }, "U" => new[] { "T", "U" }, "Z" => new[] { "R", "S" }, "W" => new[] { "C", "D", "E" }, _ => null };
            if (parts == null)
            {
                Reject(m, m.Get(11), "Unknown conditional order");
                return;
            }
            var legs = Legs(m);
            int first = parts.Length - legs.Count;
            string group = null;
            var placed = new List<TallelioOrder>();
            for (int i = 0; i < parts.Length; i++)
            {
                var order = OrderOf(m, parts[i]);
                var leg = i >= first ? legs[i - first] : null;
                if (leg != null)
                {
                    order.Side = leg.Get(624) ?? order.Side;
                    order.Quantity = leg.GetDouble(10526);
                    order.Price = Price(leg, 10524);
                    order.Type = order.Price.HasValue ? "2" : "1";
                    order.StopPrice = Price(leg, 10577) ?? Price(leg, 10548);
                    order.TakeProfit = leg.Get(10521) == "0";
                    order.TimeInForce = leg.Get(10580) ?? order.TimeInForce;
                    order.ExpireDate = leg.GetDate(10579) ?? order.ExpireDate;
                    order.Waiting = first > 0;
                }
                order.DdmGroup = group;
                string error = _book.Place(User, order, false);
                if (error != null)
                {
                    Reject(m, m.Get(11), error);
                    return;
                }
                group = group ?? order.Id;
                order.DdmGroup = group;
                placed.Add(order);
            }
            placed.ForEach(_book.Trade);
        }

        // The repeating leg group after 555: each leg starts at 600.
        static List<FixMessage> Legs(FixMessage m)
        {
            var legs = new List<FixMessage>();
            foreach (var field in m.Fields.SkipWhile(f => f.Key != 555).Skip(1))
            {
                if (field.Key == 600)
                {
                    legs.Add(new FixMessage("leg"));
                }
                legs.LastOrDefault()?.Fields.Add(field);
            }
            return legs;
        }

        void Positions(FixMessage m)
        {
            string account = m.Get(1);
            lock (_positionSubscriptions)
            {
                if (m.Get(263) == "1")
                {
                    _positionSubscriptions[account] = m.Get(710);
                }
                else
                {
                    _positionSubscriptions.Remove(account);
                }
            }
            if (m.Get(263) != "2")
            {
                SendPositions(account, m.Get(710));
            }
        }

        // One AP for cash (BCSH cash, BCAV free, BSVL papers' value, BWVL the whole account, BFLO
        // and BCLO bound by buy orders, BMXB and BMXO the most to buy), one a position of an
        // instrument settled in a currency (B110 quantity, B120 blocked by sell orders, 730 and BVAL
        // the reference price and the value at it in that currency, 10721 and BVAQ the same in the
        // quote currency; where the currency is another, 10718 and 10719 the two and 10720 the rate
        // of a sale today), then the statement image end.
        void SendPositions(string number, string requestId)
        {
            var account = _book.FindAccount(User, number);
            if (account == null)
            {
                Send(new FixMessage("B").Add(1, number).Add(10501, "S").Add(10503, "E"));
                return;
            }
            List<(Instrument Instrument, string Currency, double Held, double Blocked)> held;
            lock (_book.SyncRoot)
            {
                held = account.Positions.SelectMany(p => p.Value.Keys.Select(currency => (p.Key, currency)))
                    .Union(_reported.Where(r => r.Item1 == number).Select(r => (r.Item2, r.Item3))).ToList()
                    .Select(p => (Instrument: _book.Market.Find(p.Item1), Currency: p.Item2)).Where(p => p.Instrument != null)
                    .Select(p => (p.Instrument, p.Currency, _book.Held(account, p.Instrument.Isin, p.Currency), _book.Blocked(account, p.Instrument.Isin, p.Currency))).ToList();
                held.ForEach(h => _reported.Add((number, h.Instrument.Isin, h.Currency)));
            }
            // Cash first, one report a currency of the account (with the value of the papers settled
            // in it): the client takes the first report of the account and currency as its money
            // report.
            foreach (string currency in account.Currencies.Keys.Prepend("PLN"))
            {
                double cash = currency == "PLN" ? account.Cash : account.Currencies[currency];
                double free = _book.FreeCash(account, currency);
                double value = held.Where(h => h.Currency == currency).Sum(h => h.Held * h.Instrument.Last * SaleRate(h.Instrument, currency));
                Send(new FixMessage("AP").Add(710, requestId).Add(1, number).Add(15, currency).Add(120, currency)
                    .Add(707, "BCSH").Add(708, cash).Add(707, "BCAV").Add(708, free).Add(707, "BSVL").Add(708, Math.Round(value, 2))
                    .Add(707, "BWVL").Add(708, Math.Round(value + cash, 2)).Add(707, "BFLO").Add(708, Math.Round(cash - free, 2))
                    .Add(707, "BCLO").Add(708, Math.Round(cash - free, 2)).Add(707, "BMXB").Add(708, free).Add(707, "BMXO").Add(708, free));
            }
            foreach (var (instrument, currency, quantity, blocked) in held)
            {
                double rate = SaleRate(instrument, currency);
                var report = new FixMessage("AP").Add(710, requestId).Add(1, number).Add(48, instrument.Isin).Add(55, instrument.Name).Add(455, instrument.Short)
                    .Add(15, instrument.Currency).Add(120, currency).Add(10717, instrument.MarketName).Add(167, instrument.Kind == "future" ? "Derivatives" : null)
                    .Add(727, held.Count).Add(730, Math.Round(instrument.Reference * rate, 4)).Add(10721, instrument.Reference).Add(703, "B110").Add(704, quantity).Add(703, "B120").Add(704, blocked)
                    .Add(707, "BVAL").Add(708, Math.Round(quantity * instrument.Reference * rate, 2)).Add(707, "BVAQ").Add(708, Math.Round(quantity * instrument.Reference, 2));
                if (currency != instrument.Currency)
                {
                    report.Add(10718, instrument.Currency).Add(10719, currency).Add(10720, rate);
                }
                Send(report);
            }
            Send(new FixMessage("B").Add(1, number).Add(10501, "S").Add(10503, "E"));
        }

        // The rate of a sale today from the instrument's currency into the one it is paid in.
        double SaleRate(Instrument instrument, string currency)
        {
            return _book.Rate(TallelioBook.RateCode(false, true), instrument.Currency, currency);
        }

        void OnReport(string account, FixMessage report)
        {
            if (User != null && _book.FindAccount(User, account) != null)
            {
                Send(report);
                if (report.Get(150) == "F")
                {
                    Send(ExecutionNotice(account, report));
                }
                // A cancelled order is news of the outlook (category H), shown and notified.
                if (report.Get(150) == "4")
                {
                    TallelioData.Item news;
                    lock (_book.SyncRoot)
                    {
                        news = _book.Data.Outlook.Last(i => i.Id.ToString() == report.Get(37));
                    }
                    Send(Notice(account, "H", "B", news.Id, news.Text));
                }
            }
        }

        // A trade also comes as a notification (an outlook message of category D) with its
        // details: side K/S, instrument, done and ordered quantities, price kind (T = priced,
        // P = market), price and currency.
        static FixMessage ExecutionNotice(string account, FixMessage trade)
        {
            return Notice(account, "D", "N", trade.Get(17), $"Transakcja {trade.Get(455)}", ("TSD", trade.Get(54) == "1" ? "K" : "S"), ("TSC", trade.Get(455)),
                ("TDN", trade.Get(14)), ("TQT", trade.Get(38)), ("TLT", trade.Get(40) == "1" ? "P" : "T"), ("TQU", trade.Get(31)), ("TCR", trade.Get(15)));
        }

        // A notification: an outlook message of a category (10612) with its details by name
        // (10622 name, 10624 value); of outlook type (10702) N it only notifies, of B it is also
        // listed in the outlook.
        static FixMessage Notice(string account, string category, string outlookType, object id, string text, params (string Name, string Value)[] details)
        {
            var notice = new FixMessage("B").Add(1, account).Add(10501, "O").Add(10503, "N").Add(10702, outlookType).Add(10612, category)
                .Add(10502, id).Add(42, DateTime.Now).Add(61, "0").Add(355, text);
            foreach (var (name, value) in details)
            {
                notice.Add(10622, name).Add(10624, value);
            }
            return notice;
        }

        // A price alert fired, as a notification of category K.
        public void OnAlert(string instrument)
        {
            Send(Notice(User.Accounts.FirstOrDefault()?.Number, "K", "N", NextNoticeId(), $"Alert cenowy {instrument}"));
        }

        static int NextNoticeId()
        {
            return Interlocked.Increment(ref _lastNoticeId);
        }

        // A change of cash (transfer, credit) as a notification of category J: account, value
        // and currency.
        static FixMessage IncomeNotice(string account, double value, string currency = "PLN")
        {
            return Notice(account, "J", "N", NextNoticeId(), "Zmiana stanu rachunku", ("AAN", account), ("AVL", value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)), ("ACR", currency));
        }

        void OnAccountChanged(string account)
        {
            string requestId;
            lock (_positionSubscriptions)
            {
                _positionSubscriptions.TryGetValue(account, out requestId);
            }
            if (requestId != null)
            {
                SendPositions(account, requestId);
            }
        }

        // Free cash in the asked currency (15) and the destinations: the account's bank account in
        // the currency from the data (an external account, Z) and the user's other accounts that
        // hold the currency (internal, by kind: K shares, T derivatives, R foreign), each payable
        // today or the next day, in the user's name.
        void TransferData(FixMessage m)
        {
            var account = _book.FindAccount(User, m.Get(1));
            string currency = m.Get(15) ?? "PLN";
            string bank = _book.Data.BankAccounts.GetValueOrDefault(m.Get(1) ?? "")?.GetValueOrDefault(currency);
            var destinations = User.Accounts.Where(a => a != account && (currency == "PLN" || a.Currencies.ContainsKey(currency)))
                .Select(a => (a.Number, a.Type switch { "P" => "T", "K" => "R", _ => "K" })).Prepend((bank, "Z")).Where(d => d.Item1 != null).ToList();
            var answer = Answer("U2", m).Add(1, m.Get(1)).Add(15, currency).Add(10520, account == null ? 0 : _book.FreeCash(account, currency)).Add(10522, destinations.Count);
            foreach (var (number, kind) in destinations)
            {
                answer.Add(10523, number).Add(10525, kind).Add(10527, currency).Add(10529, DateTime.Today).Add(10529, DateTime.Today.AddDays(1)).Add(10593, User.Name);
            }
            Send(answer.Add(10589, User.Name));
        }

        // A transfer out of the account's cash in the currency (15), into another account of the
        // user's when it names one (10523), booked in the financial history in that currency on
        // the transfer's date (10529).
        void Transfer(FixMessage m)
        {
            var account = _book.FindAccount(User, m.Get(1));
            var destination = User.Accounts.FirstOrDefault(a => a.Number == m.Get(10523) && a != account);
            string currency = m.Get(15) ?? "PLN";
            double amount = m.GetDouble(10534);
            DateTime date = m.GetDate(10529) ?? DateTime.Today;
            if (account == null || amount <= 0 || amount > _book.FreeCash(account, currency) || currency != "PLN" && destination?.Currencies.ContainsKey(currency) == false)
            {
                Reject(m, m.Get(923), "Transfer refused");
                return;
            }
            lock (_book.SyncRoot)
            {
                TallelioBook.AddCash(account, currency, -amount);
                _book.Operations.Add((account.Number, date, 2, -amount, "Przelew " + m.Get(10523), currency));
                if (destination != null)
                {
                    TallelioBook.AddCash(destination, currency, amount);
                    _book.Operations.Add((destination.Number, date, 1, amount, "Przelew z " + account.Number, currency));
                }
                _book.Save();
            }
            Send(Answer("U18", m).Add(10600, "T"));
            Send(IncomeNotice(account.Number, -amount, currency));
            OnAccountChanged(account.Number);
            if (destination != null)
            {
                OnAccountChanged(destination.Number);
            }
        }

        void Credit(FixMessage m)
        {
            if (!_book.Data.Credits.ContainsKey(m.Get(1) ?? ""))
            {
                Reject(m, m.Get(923), "No credit line");
                return;
            }
            Send(CreditInfo(m.Get(1)).Add(923, m.Get(923)));
        }

        // The credit info (U5) of the account's line.
        FixMessage CreditInfo(string account)
        {
            double limit = _book.Data.Credits[account];
            double used = CreditUsed(account);
            return new FixMessage("U5").Add(1, account).Add(10535, 1).Add(10587, "K/" + account).Add(10505, DateTime.Today.AddMonths(-1)).Add(10506, DateTime.Today.AddYears(1))
                .Add(10507, limit).Add(10510, used).Add(10512, limit).Add(10513, used).Add(10514, limit - used).Add(10515, used).Add(10518, limit - used)
                .Add(10536, 1).Add(10538, DateTime.Today);
        }

        // What is used of the account's line: the sum of its draws (money paid in, kind 1, plus)
        // and paybacks (kind 4, minus).
        double CreditUsed(string account)
        {
            return _book.Operations.Where(o => o.Account == account && (o.Type == 4 || o.Type == 1 && o.Description == "Kredyt")).Sum(o => o.Value);
        }

        // Draw (U8) up to what is left of the line, or pay back (U6) up to what is used: the cash
        // moves by the amount (10537), booked as a payment in or a repayment, and the new credit
        // info is pushed.
        void CreditDraw(FixMessage m)
        {
            var account = _book.FindAccount(User, m.Get(1));
            double amount = m.GetDouble(10537) * (m.Type == "U8" ? 1 : -1);
            double used = CreditUsed(m.Get(1));
            if (account == null || !_book.Data.Credits.TryGetValue(account.Number, out double limit) || amount == 0 || account.Cash + amount < 0
                || used + amount > limit || used + amount < 0)
            {
                Reject(m, m.Get(923), "Credit operation refused");
                return;
            }
            lock (_book.SyncRoot)
            {
                account.Cash = Math.Round(account.Cash + amount, 2);
                _book.Operations.Add((account.Number, DateTime.Today, m.Type == "U8" ? 1 : 4, amount, m.Type == "U8" ? "Kredyt" : "Splata kredytu", "PLN"));
                _book.Save();
            }
            Send(Answer("U18", m).Add(10600, m.Type == "U8" ? "A" : "P"));
            Send(CreditInfo(account.Number));
            Send(IncomeNotice(account.Number, amount));
            OnAccountChanged(account.Number);
        }

        // A page (10541 from 0 as the client counts, or from firstPage; 10533 rows) of the items,
        // each with 584/923 of the request, 911, 912 (Y on the last of the page) and 10572 (Y when
        // no page follows).
        void SendPage(FixMessage m, List<FixMessage> items, int idTag, FixMessage none, int firstPage = 0)
        {
            int rows = m.GetInt(10533, 20);
            int page = Math.Max(firstPage, m.GetInt(10541, firstPage)) - firstPage;
            var shown = items.Skip(page * rows).Take(rows).ToList();
            if (shown.Count == 0)
            {
                Send(none);
                return;
            }
            for (int i = 0; i < shown.Count; i++)
            {
                Send(shown[i].Add(idTag, m.Get(idTag == 584 ? 923 : idTag)).Add(911, items.Count).Add(912, i == shown.Count - 1)
                    .Add(10572, (page + 1) * rows >= items.Count));
            }
        }

        // The date from 10604 to 10605, both days in; the PAP search sends the day after its last
        // (endExcluded).
        static bool InRange(FixMessage m, DateTime date, bool endExcluded = false)
        {
            return date.Date >= (m.GetDate(10604) ?? DateTime.MinValue) && date.Date <= (m.GetDate(10605)?.AddDays(endExcluded ? -1 : 0) ?? DateTime.MaxValue);
        }

        void History(FixMessage m)
        {
            List<FixMessage> reports;
            lock (_book.SyncRoot)
            {
                reports = _book.Orders.Where(o => o.Account == m.Get(1) && _book.FindAccount(User, o.Account) != null && InRange(m, m.Get(10540) == "D" ? o.Time.ToLocalTime() : o.TradeDate)
                        && (m.Get(10715) != "A" || !o.IsActive) && (m.Get(54) == null || m.Get(54) == o.Side) && (m.Get(48) == null || m.Get(48) == o.Isin)
                        && (m.Get(39) == null || m.Get(39) == o.Status))
                    .OrderByDescending(o => o.Time).Select(o => _book.ReportOf(o, "I")).ToList();
            }
            SendPage(m, reports, 584, new FixMessage("j").Add(372, "U9").Add(379, m.Get(923)).Add(380, 0).Add(355, "Brak zlecen"));
        }

        void Transactions(FixMessage m)
        {
            List<FixMessage> trades;
            lock (_book.SyncRoot)
            {
                trades = _book.Executions.Where(t => t.Get(1) == m.Get(1) && _book.FindAccount(User, t.Get(1)) != null && (m.Get(37) == null || m.Get(37) == t.Get(37))
                        && (m.Get(48) == null || m.Get(48) == t.Get(48)) && InRange(m, DateTime.Today))
                    .Select(t => { var copy = new FixMessage("8"); copy.Fields.AddRange(t.Fields.Where(f => f.Key != 584 && f.Key != 911 && f.Key != 912 && f.Key != 10572)); return copy; })
                    .Reverse().ToList();
            }
            SendPage(m, trades, 584, new FixMessage("j").Add(372, "U33").Add(379, m.Get(923)).Add(380, 0).Add(355, "Brak transakcji"));
        }

        // The operations of a type (10542: 7 all, 0 all but trades) in a currency (15, none: all),
        // each in its own, by date, newest first.
        void Financial(FixMessage m)
        {
            int type = m.GetInt(10542, 7);
            string currency = m.Get(15);
            List<FixMessage> items;
            lock (_book.SyncRoot)
            {
                items = _book.Operations.Where(o => o.Account == m.Get(1) && _book.FindAccount(User, o.Account) != null && InRange(m, o.Date)
                        && (type == 7 || type == o.Type || type == 0 && o.Type != 6) && (currency == null || currency == o.Currency))
                    .Reverse().OrderByDescending(o => o.Date).Select((o, n) => new FixMessage("U13").Add(1, o.Account).Add(10542, o.Type).Add(10543, o.Date).Add(10545, o.Description)
                        .Add(10546, o.Value).Add(10547, n + 1).Add(15, o.Currency)).ToList();
            }
            SendPage(m, items, 923, new FixMessage("j").Add(372, "U11").Add(379, m.Get(923)).Add(380, 0).Add(355, "Brak operacji"));
        }

        // Order value at the limit (or the current) price with the commission, in the settlement
        // currency the order names (120) at the rate of its side and validity, which it sends.
        void Calculate(FixMessage m)
        {
            var instrument = _book.Market.Find(m.Get(48) ?? "");
            double price = Price(m, 44) is double p && p > 0 ? p : instrument?.Last ?? 0;
            string code = TallelioBook.RateCode(m.Get(54) == "1", m.Get(59) == "0" || m.GetDate(10604) == m.GetDate(10605));
            double paid = instrument == null || m.Get(120) == null ? price : price * _book.Rate(code, instrument.Currency, m.Get(120));
            double quantity = m.Get(38) != null ? m.GetDouble(38) : (m.GetDouble(10550) > 0 && paid > 0 ? Math.Floor(m.GetDouble(10550) / paid) : 0);
            // Neither a count nor an amount (the account balance): as many as the free cash pays
            // for with the commission.
            if (m.Get(38) == null && m.Get(10550) == null && paid > 0)
            {
                double free = Free(m);
                for (quantity = Math.Floor(free / paid); quantity > 0 && paid * quantity + TallelioBook.CommissionOf(paid * quantity) > free; quantity--)
                {
                }
            }
            double gross = Math.Round(paid * quantity, 2);
            double commission = TallelioBook.CommissionOf(gross);
            Send(Rates(Answer("U15", m).Add(38, quantity).Add(44, price).Add(12, commission).Add(10550, gross).Add(10552, m.Get(54) == "2" ? gross - commission : gross + commission),
                instrument, m.Get(120), code));
        }

        void SecInfo(FixMessage m)
        {
            var instrument = _book.Market.Find(m.Get(48) ?? "");
            if (instrument == null)
            {
                Reject(m, m.Get(923), "Unknown instrument");
                return;
            }
            var account = _book.FindAccount(User, m.Get(1));
            Send(Rates(OrderTypes(Answer("U17", m).Add(10570, 4), instrument)
                .Add(10581, 3).Add(59, "0").Add(10504, "Y").Add(10585, "D").Add(59, "1").Add(59, "6").Add(10585, "D")
                .Add(75, DateTime.Today).Add(10500, User.DeferredPayment)
                .Add(10566, 1).Add(10567, 0).Add(10568, 1e9).Add(10569, Math.Pow(10, -instrument.Precision))
                .Add(10576, "K").Add(10609, Math.Pow(10, -instrument.Precision)).Add(10610, Math.Pow(10, -instrument.Precision))
                .Add(10583, "M").Add(10584, "09.00").Add(10583, "Z").Add(10584, "17.05")
                .Add(703, "B110").Add(704, account == null ? 0 : _book.Held(account, instrument.Isin, Settlement(m, account)))
                .Add(703, "BSCZ").Add(704, Free(m))
                .Add(269, "5").Add(271, instrument.Reference), instrument, m.Get(120), "QTNBLKSB", "QTNBLKDB", "QTNBLKSS", "QTNBLKDS"));
        }

        // The form of an application that the client asks for (U31): its name (10708) and text
        // (10710) from the data, which the client shows and sends back as the application.
        FixMessage ApplicationForm(FixMessage m)
        {
            var form = _book.Data.Applications.GetValueOrDefault(m.Get(10706) ?? "");
            return Answer("U30", m).Add(10706, m.Get(10706)).Add(10708, form?.Title ?? m.Get(10706)).Add(10710, form?.Text ?? "-");
        }

        // An application (U30) is decided at once, in its favour: a notification of category I
        // with its name, date and state (A accepted).
        FixMessage Decision(FixMessage m)
        {
            return Notice(m.Get(1) ?? User.Accounts.FirstOrDefault()?.Number, "I", "N", NextNoticeId(), "Wniosek rozpatrzony",
                ("PTP", "Wniosek " + m.Get(10708)), ("PNO", DateTime.Today.ToString("yyyy-MM-dd")), ("PST", "A"));
        }

        // The order types (40), each followed by whether it may be a leg of a conditional order
        // (10611) where the instrument allows such legs (its legOrderTypes).
        static FixMessage OrderTypes(FixMessage reply, Instrument instrument)
        {
            foreach (string type in new[] { "1", "2", "3", "4" })
            {
                reply.Add(40, type);
                if (instrument.LegOrderTypes != null)
                    reply.Add(10611, instrument.LegOrderTypes.Contains(type) ? "Y" : "N");
            }
            return reply;
        }

        void Notifications(string requestId)
        {
            var reply = new FixMessage("U19").Add(923, requestId).Add(10613, _book.Data.Notifications.Count);
            foreach (var category in _book.Data.Notifications)
            {
                reply.Add(10612, category.Key).Add(10615, category.Value).Add(10616, "A").Add(10617, "A").Add(10618, "A");
            }
            Send(reply);
        }

        static FixMessage NewsOf(TallelioData.Item item, string type, string state)
        {
            return new FixMessage("B").Add(10501, type).Add(10503, state).Add(10502, item.Id).Add(42, item.Date).Add(61, "0").Add(359, item.Title).Add(355, item.Text);
        }

        // The messages centre's messages at logon: the welcome ones, then the help desk's answers.
        List<TallelioData.Item> Messages()
        {
            lock (_book.SyncRoot)
            {
                return _book.Data.Welcome.Concat(_book.Helpdesk.Where(h => h.Login == User.Login).Select(h => h.Answer)).ToList();
            }
        }

        bool IsRead(TallelioData.Item item)
        {
            lock (_book.SyncRoot)
            {
                return _book.ReadMessages.Contains((User.Login, item.Id));
            }
        }

        // A message to the help desk (e-mail and text in the two 355 lines) is kept and confirmed
        // (state C); the desk answers it at once with a message of the messages centre that is
        // also a help-desk notification (category C).
        void Helpdesk(FixMessage m)
        {
            var lines = m.GetAll(355);
            var answer = new TallelioData.Item { Title = "Odpowiedz biura", Text = $"Dziekujemy za wiadomosc \"{lines.Last()}\". Odpowiemy na adres {lines.First()}." };
            lock (_book.SyncRoot)
            {
                answer.Id = 500 + _book.Helpdesk.Count + 1;
                _book.Helpdesk.Add((User.Login, lines.First(), lines.Last(), answer));
                _book.Save();
            }
            Send(new FixMessage("B").Add(10501, "H").Add(10503, "C").Add(10502, answer.Id));
            Send(NewsOf(answer, "W", "N").Add(10702, "N").Add(10612, "C"));
        }

        // B requests: outlook image (R: today's notices of every account) or one account's all
        // (A, "more"), welcome/help-desk history, PAP image, information services;
        // the confirmation of a message read (state C) and a new message to the help desk.
        void News(FixMessage m, string requestId)
        {
            string type = m.Get(10501);
            if (m.Get(10503) == "C")
            {
                lock (_book.SyncRoot)
                {
                    _book.ReadMessages.Add((User.Login, m.GetInt(10502)));
                    _book.Save();
                }
                return;
            }
            if (type == "H" && m.Get(10503) == "N")
            {
                Helpdesk(m);
                return;
            }
            if (m.Get(10503) != "R" && (type != "O" || m.Get(10503) != "A"))
            {
                return;
            }
            switch (type)
            {
                case "O":
                    List<TallelioData.Item> outlook;
                    lock (_book.SyncRoot)
                    {
                        outlook = _book.Data.Outlook.Where(i => _book.FindAccount(User, i.Account) != null && (m.Get(10503) == "A" ? i.Account == m.Get(1) : i.Date.Date == DateTime.Today)).ToList();
                    }
                    foreach (var item in outlook)
                    {
                        Send(NewsOf(item, "O", "N").Add(1, item.Account).Add(10702, "O"));
                    }
                    Send(new FixMessage("B").Add(10501, "O").Add(10503, "E"));
                    break;
                case "P":
                    // The live stream of today's news, as the client keeps only today's, newest first.
                    foreach (var item in _book.Data.Pap.Where(p => p.Date.Date == DateTime.Today).OrderByDescending(p => p.Date))
                    {
                        Send(PapOf(item, false).Add(923, requestId));
                    }
                    Send(new FixMessage("B").Add(923, requestId).Add(10501, "P").Add(10503, "E"));
                    break;
                case "I":
                    foreach (var kind in new[] { "U23", "U24", "U25", "U26" })
                    {
                        Information(requestId, kind, DateTime.Today);
                    }
                    break;
                default:
                    // The welcome history from page 1: page 0 is the welcome messages sent at logon.
                    SendPage(m, _book.Data.History.Select(item => NewsOf(item, type, IsRead(item) ? "C" : "N")).ToList(), 923,
                        new FixMessage("B").Add(923, requestId).Add(10501, type).Add(10503, "E").Add(912, true).Add(10572, true), 1);
                    break;
            }
        }

        static FixMessage PapOf(TallelioData.Item item, bool body)
        {
            var pap = new FixMessage("U22").Add(10667, item.Id).Add(10630, item.Title).Add(10632, item.Kind).Add(10670, item.Date.ToString("yyyy-MM-dd HH:mm"))
                .Add(10691, item.Company).Add(10692, true);
            return body ? pap.Add(10626, item.Text).Add(10668, item.Attachment == null ? 0 : 1).Add(10667, item.Attachment == null ? (int?)null : item.Id * 10).Add(10645, item.Attachment) : pap;
        }

        // The phrase (10626) in the column that 10669 names: T the title, D the body, A both; one
        // page (10541 from 0, 10533 rows) of the news found, newest first.
        void PapSearch(FixMessage m)
        {
            string text = m.Get(10626) ?? "";
            var found = _book.Data.Pap.Where(p => InRange(m, p.Date, true) && (m.Get(10669) switch { "D" => p.Text, "A" => p.Title + " " + p.Text, _ => p.Title })
                .Contains(text, StringComparison.OrdinalIgnoreCase)).OrderByDescending(p => p.Date).ToList();
            int rows = m.GetInt(10533, 20);
            int page = Math.Max(0, m.GetInt(10541));
            var reply = Answer("U21", m).Add(911, found.Count).Add(912, true).Add(10572, (page + 1) * rows >= found.Count);
            foreach (var item in found.Skip(page * rows).Take(rows))
            {
                reply.Fields.AddRange(PapOf(item, false).Fields);
            }
            Send(reply);
        }

        void Pap(FixMessage m, string requestId)
        {
            var item = _book.Data.Pap.FirstOrDefault(p => p.Id == m.GetInt(10667));
            Send(item == null ? new FixMessage("U22").Add(923, requestId).Add(10667, m.GetInt(10667)).Add(10692, false) : PapOf(item, true).Add(923, requestId));
        }

        void Attachment(FixMessage m)
        {
            var item = _book.Data.Pap.Concat(_book.Data.Information).FirstOrDefault(p => p.Id * 10 == m.GetInt(10667));
            Send(Answer("U27", m).Add(10667, m.Get(10667)).Add(10633, m.Get(10633)).Add(10671, "D").Add(10628, item?.Url ?? "-"));
        }

        // Information services of one kind for a day: the list of days that have items (U28),
        // then the day's items, 912=Y on the last.
        void Information(string requestId, string kind, DateTime day)
        {
            var items = _book.Data.Information.Where(i => i.Kind == kind).ToList();
            var dates = new FixMessage("U28").Add(923, requestId).Add(10687, kind).Add(10678, items.Select(i => i.Date.Date).Distinct().Count());
            foreach (var date in items.Select(i => i.Date.Date).Distinct())
            {
                dates.Add(10680, date.ToString("yyyyMMdd"));
            }
            Send(dates);
            var shown = items.Where(i => i.Date.Date == day.Date).ToList();
            for (int n = 0; n < shown.Count; n++)
            {
                var i = shown[n];
                var info = new FixMessage(kind).Add(923, requestId).Add(10667, i.Id).Add(10634, "N").Add(10635, i.Date).Add(912, n == shown.Count - 1);
                Send(kind == "U26"
                    ? info.Add(10661, i.Company).Add(10663, i.Title).Add(10665, i.Market).Add(10666, i.Date).Add(10643, i.Text)
                    : Details(info.Add(10637, i.Author).Add(10639, i.Title).Add(10643, i.Text), i));
            }
        }

        // A comment's introduction and attachment list (10672, then id and name each); a macro
        // event's country, period, importance, values (10688, then a publication with its actual,
        // forecast, previous and revised values) and chart (10697, then date and value each).
        static FixMessage Details(FixMessage info, TallelioData.Item i)
        {
            info.Add(10641, i.Introduction).Add(10649, i.Country).Add(10651, i.Period).Add(10681, i.Importance).Add(10695, i.Unit);
            if (i.Attachment != null)
            {
                info.Add(10672, 1).Add(10667, i.Id * 10).Add(10645, i.Attachment);
            }
            if (i.Values.Count > 0)
            {
                info.Add(10688, 1).Add(10689, i.Date).Add(10653, i.Values[0]).Add(10655, i.Values.ElementAtOrDefault(1))
                    .Add(10657, i.Values.ElementAtOrDefault(2)).Add(10659, i.Values.ElementAtOrDefault(3));
            }
            if (i.Points.Count > 0)
            {
                info.Add(10696, "L").Add(10697, i.Points.Count);
                for (int k = 0; k < i.Points.Count; k++)
                {
                    info.Add(10698, i.Date.Date.AddMonths(k + 1 - i.Points.Count)).Add(10699, i.Points[k]);
                }
            }
            return info;
        }
    }
}

// Stand-in of the trading (Tallelio) server: the state behind every answer. Accounts, cash and
// positions are those of the shared UserStore; orders trade through the shared MarketState, so
// a fill changes the position and the cash and shows in the quotes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Servers.Market;
using Servers.Users;

namespace Servers.Tallelio
{
    public class TallelioBook
    {
        readonly object _lock = new object();
        // Demo users by the device (10016) that registered them.
        readonly Dictionary<string, User> _demoDevices = new Dictionary<string, User>();
        // Where the state kept across restarts is stored (null: in memory only): Biometric.txt and
        // what the users did (Book.json).
        readonly string _stateFolder;
        int _lastOrderId = 1000000000;
        int _lastExecId;
        bool _executing;

        public MarketState Market { get; }
        public UserStore Users { get; }
        public TallelioData Data { get; }

        public List<TallelioOrder> Orders { get; } = new List<TallelioOrder>();
        public List<FixMessage> Executions { get; } = new List<FixMessage>();
        // Cash operations by account: date, type (OperationType), value, description, currency.
        public List<(string Account, DateTime Date, int Type, double Value, string Description, string Currency)> Operations { get; } = new List<(string, DateTime, int, double, string, string)>();
        // Logins whose fingerprint logon is on (an accepted BMTBIA application; BMTBIR turns it
        // off), kept in the state folder's Biometric.txt, one a line.
        public HashSet<string> BiometricLogins { get; } = new HashSet<string>();
        // The messages centre by user login: the ids of the messages read, and the user's messages to
        // the help desk (e-mail, text) with the desk's answer to each.
        public HashSet<(string Login, int Id)> ReadMessages { get; } = new HashSet<(string, int)>();
        public List<(string Login, string Email, string Text, TallelioData.Item Answer)> Helpdesk { get; } = new List<(string, string, string, TallelioData.Item)>();

        // Every execution report and position change, by account; sessions pass on their user's.
        public event Action<string, FixMessage> Report;
        public event Action<string> AccountChanged;

        public TallelioBook(MarketState market, UserStore users, TallelioData data, string stateFolder = null)
        {
            Market = market;
            Users = users;
            Data = data;
            _stateFolder = stateFolder;
            if (stateFolder != null && File.Exists(Path.Combine(stateFolder, "Biometric.txt")))
            {
                BiometricLogins.UnionWith(File.ReadAllLines(Path.Combine(stateFolder, "Biometric.txt")));
            }
            Operations.AddRange(data.Operations.Select(o => (o.Account, o.Date.Date, int.Parse(o.Kind), o.Value, o.Text, "PLN")));
            market.Traded += OnTraded;
            foreach (var past in data.Past)
            {
                for (int i = 0; i < past.Count; i++)
                {
                    var day = DateTime.Today.AddDays(past.Day);
                    Orders.Add(new TallelioOrder { Id = (900000001 + Orders.Count).ToString(), Account = past.Account, Isin = past.Isin, Side = past.Side, Type = "2",
                        TimeInForce = "0", Quantity = past.Quantity, Price = past.Price, Status = "4", TradeDate = day, Time = day.AddHours(9).AddMinutes(i).ToUniversalTime() });
                }
            }
            // A PAP item with a count stands for that many alike, a minute apart, numbered.
            data.Pap = data.Pap.SelectMany(p => p.Count == 0 ? new[] { p } : Enumerable.Range(0, p.Count).Select(i => new TallelioData.Item { Id = p.Id + i, Kind = p.Kind,
                Company = p.Company, Title = $"{p.Title} {i + 1}", Text = p.Text, Day = p.Day, Minute = p.Minute + i })).ToList();
            market.UserOrders = RestingOrders;
            var saved = StateFile.Read(stateFolder, "Book.json");
            if (saved != null)
            {
                Load(saved);
            }
        }

        // What the users did, in place of the data's: the accounts with their cash and positions,
        // demo registrations, orders, trades, cash operations (credit use among them), permissions
        // that applications gave, the outlook's news of orders, the messages read and those to the
        // help desk.
        void Load(JObject saved)
        {
            foreach (var (login, accounts) in saved["accounts"].ToObject<Dictionary<string, List<UserAccount>>>())
            {
                Users.Find(login).Accounts = accounts;
            }
            foreach (var (device, user) in saved["demo"].ToObject<Dictionary<string, User>>())
            {
                Users.Users.Add(_demoDevices[device] = user);
            }
            Orders.Clear();
            Orders.AddRange(saved["orders"].ToObject<List<TallelioOrder>>());
            Executions.AddRange(saved["executions"].ToObject<List<FixMessage>>());
            Operations.Clear();
            Operations.AddRange(saved["operations"].ToObject<List<(string, DateTime, int, double, string, string)>>());
            Data.Permissions = saved["permissions"].ToObject<Dictionary<string, Dictionary<string, bool>>>();
            Data.Outlook.AddRange(saved["outlook"].ToObject<List<TallelioData.Item>>());
            ReadMessages.UnionWith(saved["readMessages"].ToObject<List<(string, int)>>());
            Helpdesk.AddRange(saved["helpdesk"].ToObject<List<(string, string, string, TallelioData.Item)>>());
            _lastOrderId = (int)saved["lastOrderId"];
            _lastExecId = (int)saved["lastExecId"];
        }

        // Written at each change, to the state folder's Book.json.
        public void Save()
        {
            lock (_lock)
            {
                StateFile.Write(_stateFolder, "Book.json", new
                {
                    accounts = Users.Users.Except(_demoDevices.Values).ToDictionary(u => u.Login, u => u.Accounts), demo = _demoDevices, orders = Orders,
                    executions = Executions, operations = Operations, permissions = Data.Permissions, outlook = Data.Outlook.Where(i => i.Time != null), readMessages = ReadMessages, helpdesk = Helpdesk,
                    lastOrderId = _lastOrderId, lastExecId = _lastExecId,
                });
            }
        }

        // Fingerprint logon on or off for the login, kept in the state folder.
        public void SetBiometric(string login, bool on)
        {
            lock (_lock)
            {
                if (on)
                {
                    BiometricLogins.Add(login);
                }
                else
                {
                    BiometricLogins.Remove(login);
                }
                if (_stateFolder != null)
                {
                    Directory.CreateDirectory(_stateFolder);
                    File.WriteAllLines(Path.Combine(_stateFolder, "Biometric.txt"), BiometricLogins);
                }
            }
        }

        // The active limit orders (stop limits once triggered) that wait in the market's book.
        IEnumerable<(bool Buy, double Price, double Quantity)> RestingOrders(Instrument instrument)
        {
            lock (_lock)
            {
                return Orders.Where(o => o.Isin == instrument.Isin && o.IsActive && o.DdmType == null && (o.Type == "2" || o.Type == "4" && o.Triggered))
                    .Select(o => (o.IsBuy, o.Price.Value, o.LeavesQty)).ToList();
            }
        }

        public object SyncRoot => _lock;

        // The client sends lower-case hex SHA-1 of the ISO-8859-2 bytes of password + login.
        public static string PasswordHash(string password, string login)
        {
            return Convert.ToHexString(SHA1.HashData(FixCodec.Latin2.GetBytes(password + login))).ToLowerInvariant();
        }

        public User CheckLogon(string login, string hash)
        {
            var user = Users.Find(login);
            return user != null && hash == PasswordHash(user.Password, login) ? user : null;
        }

        public User FindDemo(string device)
        {
            lock (_lock)
            {
                return _demoDevices.GetValueOrDefault(device ?? "");
            }
        }

        // A demo registration opens a demo user (login = e-mail) with one account holding the demo cash.
        public User RegisterDemo(string device, string firstName, string lastName, string email)
        {
            lock (_lock)
            {
                var user = new User { Login = email, Name = firstName + " " + lastName };
                user.Accounts.Add(new UserAccount { Number = "99-00-" + (100001 + _demoDevices.Count), Cash = Data.DemoCash });
                Users.Users.Add(user);
                _demoDevices[device ?? ""] = user;
                Save();
                return user;
            }
        }

        public UserAccount FindAccount(User user, string number)
        {
            return user?.Accounts.FirstOrDefault(a => a.Number == number);
        }

        public static double CommissionOf(double value)
        {
            return value == 0 ? 0 : Math.Round(Math.Max(3, value * 0.0039), 2);
        }

        // The cash a trade of the instrument moves: the instrument's currency where the account
        // holds it, PLN otherwise.
        public static string CashCurrency(UserAccount account, Instrument instrument)
        {
            return instrument != null && account.Currencies.ContainsKey(instrument.Currency) ? instrument.Currency : "PLN";
        }

        // The cash an order is paid in: the currency it names (120), else its instrument's cash.
        public string CurrencyOf(UserAccount account, TallelioOrder order)
        {
            return order.Settlement ?? CashCurrency(account, Market.Find(order.Isin));
        }

        // The code of a rate (10725): QTNBLK, then S for an order of one session (of a day's
        // validity, or from and to the same day) or D for one over dates, then B for a buy or S
        // for a sale.
        public static string RateCode(bool buy, bool session)
        {
            return "QTNBLK" + (session ? "S" : "D") + (buy ? "B" : "S");
        }

        // The rate of the code from one currency into another, through their rates against PLN.
        public double Rate(string code, string from, string to)
        {
            return Math.Round((from == "PLN" ? 1 : Data.Rates[from][code]) / (to == "PLN" ? 1 : Data.Rates[to][code]), 4);
        }

        // The rate at which the order's value in its instrument's currency is paid in its own.
        double RateOf(UserAccount account, TallelioOrder order)
        {
            bool session = order.TimeInForce == "0" || (order.ExpireDate ?? order.TradeDate).Date == order.TradeDate.Date;
            return Rate(RateCode(order.IsBuy, session), Market.Find(order.Isin).Currency, CurrencyOf(account, order));
        }

        public static void AddCash(UserAccount account, string currency, double amount)
        {
            if (currency == "PLN")
            {
                account.Cash = Math.Round(account.Cash + amount, 2);
            }
            else
            {
                account.Currencies[currency] = Math.Round(account.Currencies[currency] + amount, 2);
            }
        }

        // Cash in the currency not bound by active buy orders paid in it.
        public double FreeCash(UserAccount account, string currency = "PLN")
        {
            lock (_lock)
            {
                double bound = Orders.Where(o => o.Account == account.Number && o.IsActive && o.IsBuy && CurrencyOf(account, o) == currency)
                    .Sum(o => o.LeavesQty * PriceOf(o) * RateOf(account, o));
                return Math.Round((currency == "PLN" ? account.Cash : account.Currencies.GetValueOrDefault(currency)) - bound, 2);
            }
        }

        // The position of the instrument settled in the currency.
        public double Held(UserAccount account, string isin, string currency)
        {
            return account.Positions.GetValueOrDefault(isin)?.GetValueOrDefault(currency) ?? 0;
        }

        public double Blocked(UserAccount account, string isin, string currency)
        {
            lock (_lock)
            {
                return Orders.Where(o => o.Account == account.Number && o.Isin == isin && o.IsActive && !o.IsBuy && CurrencyOf(account, o) == currency).Sum(o => o.LeavesQty);
            }
        }

        double PriceOf(TallelioOrder order)
        {
            return order.Price ?? Market.Find(order.Isin)?.Last ?? 0;
        }

        // A new order: null, or the reason it is refused. Unless told not to (the parts of a
        // conditional order, which trade once all are placed), it trades at once if it can.
        public string Place(User user, TallelioOrder order, bool trade = true)
        {
            var account = FindAccount(user, order.Account);
            var instrument = Market.Find(order.Isin);
            if (account == null)
            {
                return "Unknown account";
            }
            if (instrument == null || instrument.Kind == "index")
            {
                return "Unknown instrument";
            }
            // A derivatives account (P) trades the contracted segment (futures) only, the others
            // the cash one.
            if ((account.Type == "P") != (instrument.Segment == "Contracted"))
            {
                return "Account does not trade the instrument";
            }
            if (order.Quantity <= 0 || (order.Type == "2" && order.Trail == null || order.Type == "4") && !(order.Price > 0))
            {
                return "Wrong quantity or price";
            }
            lock (_lock)
            {
                double price = (order.Price ?? instrument.Last) * RateOf(account, order);
                string currency = CurrencyOf(account, order);
                if (!order.Waiting && order.IsBuy && order.Quantity * price + CommissionOf(order.Quantity * price) > FreeCash(account, currency))
                {
                    return "Insufficient funds";
                }
                // A sale counts from the position of the currency that it is settled in.
                if (!order.Waiting && !order.IsBuy && instrument.Kind != "future" && order.Quantity > Held(account, order.Isin, currency) - Blocked(account, order.Isin, currency))
                {
                    return "Insufficient securities";
                }
                order.Id = (++_lastOrderId).ToString();
                order.TradeDate = order.TradeDate == default ? DateTime.Today : order.TradeDate;
                // A leg whose main order a trade of the market has filled since it was placed waits no more.
                order.Waiting = order.Waiting && !Orders.Any(o => o.Id == order.DdmGroup && o.Status == "2");
                Orders.Add(order);
            }
            Emit(order, "0", order.ClOrdId);
            if (trade)
            {
                TradeIfMarketable(order, instrument);
            }
            return null;
        }

        public string Cancel(User user, string orderId, string clOrdId)
        {
            TallelioOrder order = Find(user, orderId);
            if (order == null || !order.IsActive)
            {
                return "Unknown or closed order";
            }
            lock (_lock)
            {
                order.Status = "4";
            }
            Emit(order, "4", clOrdId);
            return null;
        }

        public string Change(User user, string orderId, string clOrdId, double quantity, double? price, double? stopPrice)
        {
            TallelioOrder order = Find(user, orderId);
            if (order == null || !order.IsActive)
            {
                return "Unknown or closed order";
            }
            if (quantity < order.CumQty || quantity <= 0)
            {
                return "Wrong quantity";
            }
            lock (_lock)
            {
                order.Quantity = quantity;
                order.Price = price ?? order.Price;
                order.StopPrice = stopPrice ?? order.StopPrice;
            }
            Emit(order, "5", clOrdId);
            TradeIfMarketable(order, Market.Find(order.Isin));
            return null;
        }

        public TallelioOrder Find(User user, string orderId)
        {
            lock (_lock)
            {
                return Orders.FirstOrDefault(o => o.Id == orderId && FindAccount(user, o.Account) != null);
            }
        }

        public void Trade(TallelioOrder order)
        {
            TradeIfMarketable(order, Market.Find(order.Isin));
        }

        // An order that the current price reaches trades at once, at that price, in the market.
        void TradeIfMarketable(TallelioOrder order, Instrument instrument)
        {
            lock (_lock)
            {
                if (!order.Marketable(instrument.Last))
                {
                    return;
                }
                _executing = true;
            }
            try
            {
                Fill(order, Market.Execute(instrument, instrument.Last, (long)order.LeavesQty).Price);
            }
            finally
            {
                lock (_lock)
                {
                    _executing = false;
                }
            }
        }

        // Fills what is left of the order at the price: moves securities and cash (the position and
        // the cash of the currency the trade is paid in, at the order's rate, which the trade reports
        // where it is not the instrument's), books the commission, and reports the trade and the new
        // order state.
        void Fill(TallelioOrder order, double price)
        {
            FixMessage trade;
            lock (_lock)
            {
                var owner = Users.Users.SelectMany(u => u.Accounts).First(a => a.Number == order.Account);
                double quantity = order.LeavesQty;
                double rate = RateOf(owner, order);
                double value = Math.Round(quantity * price * rate, 2);
                double commission = CommissionOf(value);
                string currency = CurrencyOf(owner, order);
                var held = owner.Positions.GetValueOrDefault(order.Isin) ?? (owner.Positions[order.Isin] = new Dictionary<string, long>());
                held[currency] = (long)(Held(owner, order.Isin, currency) + (order.IsBuy ? quantity : -quantity));
                if (held[currency] == 0 && held.Remove(currency) && held.Count == 0)
                {
                    owner.Positions.Remove(order.Isin);
                }
                var instrument = Market.Find(order.Isin);
                AddCash(owner, currency, order.IsBuy ? -value - commission : value - commission);
                order.CumQty += quantity;
                order.Value += value;
                order.Commission += commission;
                order.Status = "2";
                Orders.Where(o => o.Waiting && o.DdmGroup == order.Id).ToList().ForEach(o => o.Waiting = false);
                Operations.Add((order.Account, DateTime.Today, 6, order.IsBuy ? -value : value, $"{(order.IsBuy ? "K" : "S")} {instrument.Short} {quantity}@{price}", currency));
                Operations.Add((order.Account, DateTime.Today, 3, -commission, $"Prowizja {instrument.Short}", currency));
                trade = ReportOf(order, "F").Add(17, ++_lastExecId).Add(31, price).Add(32, quantity).Add(12, commission).Add(381, value);
                if (currency != instrument.Currency)
                {
                    trade.Add(10718, instrument.Currency).Add(10719, currency).Add(10720, rate);
                }
                Executions.Add(trade);
            }
            Report?.Invoke(order.Account, trade);
            Emit(order, "2", null);
            AccountChanged?.Invoke(order.Account);
        }

        void Emit(TallelioOrder order, string execType, string clOrdId)
        {
            FixMessage report;
            lock (_lock)
            {
                report = ReportOf(order, execType).Add(11, clOrdId);
                // A cancelled order is news of the outlook, kept with the rest; its id is the order's.
                if (execType == "4")
                {
                    Data.Outlook.Add(new TallelioData.Item { Id = int.Parse(order.Id), Account = order.Account, Time = DateTime.Now,
                        Text = $"[Zlecenia] Zlecenie {report.Get(455)} na {report.Get(38)} szt. zostalo anulowane." });
                }
                Save();
            }
            Report?.Invoke(order.Account, report);
            AccountChanged?.Invoke(order.Account);
        }

        // Execution report (8) of the order's current state.
        public FixMessage ReportOf(TallelioOrder order, string execType)
        {
            var instrument = Market.Find(order.Isin);
            return new FixMessage("8")
                .Add(37, order.Id).Add(150, execType).Add(39, order.Status).Add(1, order.Account)
                .Add(48, order.Isin).Add(55, instrument?.Name).Add(455, instrument?.Short).Add(10717, instrument?.MarketName)
                .Add(54, order.Side).Add(40, order.Type).Add(38, order.Quantity).Add(44, order.Price).Add(99, order.StopPrice)
                .Add(59, order.TimeInForce).Add(60, order.Time).Add(75, order.TradeDate).Add(432, order.ExpireDate)
                .Add(14, order.CumQty).Add(151, order.LeavesQty).Add(15, instrument?.Currency).Add(120, order.Settlement ?? instrument?.Currency)
                .Add(118, order.CumQty > 0 ? order.Value + (order.IsBuy ? order.Commission : -order.Commission) : (double?)null)
                .Add(10602, order.DdmType).Add(10603, order.DdmGroup).Add(10500, order.Otp);
        }

        // A trade of the market triggers stops (an exclusive leg cancels the others of its group)
        // and fills resting orders that it reaches.
        void OnTraded(Instrument instrument, Trade trade)
        {
            List<TallelioOrder> reached, cancelled;
            lock (_lock)
            {
                if (_executing)
                {
                    return;
                }
                var triggered = Orders.Where(o => o.Isin == instrument.Isin && !o.Triggered && o.Trigger(trade.Price)).ToList();
                cancelled = triggered.Where(o => o.Exclusive).SelectMany(t => Orders.Where(o => o.Exclusive && o.DdmGroup == t.DdmGroup && !triggered.Contains(o) && o.IsActive)).ToList();
                cancelled.ForEach(o => o.Status = "4");
                if (triggered.Count > 0)
                {
                    Save();
                }
                reached = Orders.Where(o => o.Isin == instrument.Isin && o.Marketable(trade.Price)).ToList();
                _executing = reached.Count > 0;
            }
            cancelled.ForEach(o => Emit(o, "4", null));
            try
            {
                foreach (var order in reached)
                {
                    Fill(order, trade.Price);
                }
            }
            finally
            {
                lock (_lock)
                {
                    _executing = false;
                }
            }
        }
    }
}

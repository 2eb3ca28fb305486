// Stand-in servers: the alerts cloud (REST, JSON) that AlertsModule talks to, on 127.0.0.1 and
// a free port, base <BaseUrl> = http://127.0.0.1:<port>/rest/. POST token takes the Basic
// credential of a UserStore user ("login:password", or "_key_<brand>:<token the trading stand-in
// issued>") and gives a token that expires; the other requests send Basic "_token:<token>".
// user/* keeps the user's profile, alertdefinition stores the user's alert definitions and
// alertevent lists the events; a stored definition carries SpecificMessage (the client's box)
// exactly while its Window channel is on. Each definition is checked on every MarketState trade
// and the order book after it; an event is stored and sent as a CA message to the user's RSQL
// sessions, and every definition change sends a "definitions changed" CA. An event also goes by
// the alert's channels: e-mail to the mail stand-in (Mail), SMS to standard error (kept in Sms)
// and a push through the FCM stand-in (Fcm) to each device the user registered
// (user/register_mobile; a push token is taken from whoever registered it before), its value
// written with the instrument's precision. A new e-mail address
// is confirmed by opening the link mailed to it (GET confirm/<code>, no token). The alerts, their
// events and the users' profiles are kept in the state folder's Alerts.json, written at each
// change and read at start. Replies wrap the payload in one property; a refused request gives 4xx with
// {"error":{"status":0,"errors":{field:message}}}, an unknown or expired token 401 with no body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Fcm;
using Servers.Market;
using Servers.Rsql;
using Servers.Smtp;
using Servers.Users;

namespace Servers.Alerts
{
    public class AlertsCloud
    {
        readonly object _lock = new object();
        readonly Dictionary<string, (User User, DateTime Expires)> _tokens = new Dictionary<string, (User, DateTime)>();
        readonly Dictionary<string, CloudUser> _profiles = new Dictionary<string, CloudUser>(StringComparer.OrdinalIgnoreCase);
        readonly List<CloudAlert> _alerts = new List<CloudAlert>();
        readonly List<JObject> _events = new List<JObject>();

        // An alert fired, once an event: the user's login and the instrument (the trading stand-in
        // notifies it).
        public event Action<string, string> Fired;
        readonly RsqlServer _rsql;
        // Where the state kept across restarts is stored (null: in memory only).
        readonly string _stateFolder;
        int _lastAlertId, _lastEventId;
        WebApplication _app;

        public MarketState Market { get; }
        public UserStore Users { get; }
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
        public string BaseUrl { get; private set; }
        // Where the cloud's mails go: the SMTP stand-in's store.
        public SmtpSink Mail { get; set; }
        // Where the cloud's pushes go.
        public FcmServer Fcm { get; set; }
        // The SMS texts the cloud would have sent, with their numbers.
        public List<(string PhoneNo, string Text)> Sms { get; } = new List<(string, string)>();

        // rsql: the quote server whose sessions get the CA messages; its IP message then names
        // this cloud.
        public AlertsCloud(MarketState market, UserStore users, RsqlServer rsql, string stateFolder = null)
        {
            Market = market;
            Users = users;
            _rsql = rsql;
            _stateFolder = stateFolder;
            var saved = StateFile.Read(stateFolder, "Alerts.json");
            if (saved != null)
            {
                _alerts.AddRange(saved["alerts"].ToObject<List<CloudAlert>>());
                _events.AddRange(saved["events"].ToObject<List<JObject>>());
                foreach (var (login, profile) in saved["profiles"].ToObject<Dictionary<string, CloudUser>>())
                {
                    _profiles[login] = profile;
                }
                _lastAlertId = (int)saved["lastAlertId"];
                _lastEventId = (int)saved["lastEventId"];
            }
        }

        // Written at each change, to the state folder's Alerts.json.
        void Save()
        {
            lock (_lock)
            {
                StateFile.Write(_stateFolder, "Alerts.json", new { alerts = _alerts, events = _events, profiles = _profiles, lastAlertId = _lastAlertId, lastEventId = _lastEventId });
            }
        }

        public void Start()
        {
            _app = LoopbackWeb.Create();
            _app.Run(Handle);
            _app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = _app.Urls.First().TrimEnd('/') + "/rest/";
            if (_rsql != null)
            {
                _rsql.CloudBaseUrl = BaseUrl;
            }
            Market.Traded += OnTraded;
        }

        public void Stop()
        {
            Market.Traded -= OnTraded;
            _app?.StopAsync().GetAwaiter().GetResult();
        }

        async Task Handle(HttpContext ctx)
        {
            string[] path = ctx.Request.Path.Value.Trim('/').Split('/');
            string method = ctx.Request.Method;
            if (path.Length < 2 || path[0] != "rest")
            {
                await Reply(ctx, 404, null);
                return;
            }
            JObject body = null;
            string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            if (text.Trim().Length > 0)
            {
                try
                {
                    body = JObject.Parse(text);
                }
                catch (JsonException)
                {
                    await Reply(ctx, 400, Error("body", "not JSON"));
                    return;
                }
            }
            if (path[1] == "confirm" && method == "GET")
            {
                await Reply(ctx, ConfirmEmail(path.Length > 2 ? path[2] : null) ? 200 : 404, null);
                return;
            }
            string credential = Credential(ctx);
            if (path[1] == "token" && method == "POST")
            {
                User known = Login(credential);
                await (known == null ? Reply(ctx, 401, null) : Reply(ctx, 200, new JObject { ["token"] = Issue(known) }));
                return;
            }
            User user = FromToken(credential);
            if (user == null)
            {
                await Reply(ctx, 401, null);
                return;
            }
            int.TryParse(path.Length > 2 ? path[2] : null, out int id);
            (int Status, JObject Json) reply;
            var pushes = new List<byte[]>();
            lock (_lock)
            {
                switch (path[1])
                {
                    case "user":
                        reply = UserRequest(Profile(user), method, path.Length > 2 ? path[2] : null, body?["user"] as JObject);
                        break;
                    case "alertdefinition":
                        reply = DefinitionRequest(user, method, path.Length > 2 ? id : (int?)null, body?["alertdefinition"] as JObject, Page(ctx));
                        if (reply.Status == 200 && method != "GET")
                        {
                            pushes.Add(AlertPush.DefinitionsChanged());
                        }
                        break;
                    case "alertevent" when method == "GET":
                        reply = (200, new JObject { ["alertevent"] = Slice(_events.Where(e => (string)e["login"] == user.Login).Reverse()
                            .Select(e => { var c = (JObject)e.DeepClone(); c.Remove("login"); return c; }), Page(ctx)) });
                        break;
                    default:
                        reply = (404, null);
                        break;
                }
            }
            if (method != "GET")
            {
                Save();
            }
            pushes.ForEach(p => _rsql?.SendAlert(user.Login, p));
            await Reply(ctx, reply.Status, reply.Json);
        }

        (int, JObject) UserRequest(CloudUser profile, string method, string action, JObject data)
        {
            if (method == "GET" && action == null)
            {
                return (200, new JObject { ["user"] = profile.ToJson() });
            }
            if (method != "PUT")
            {
                return (404, null);
            }
            string value;
            switch (action)
            {
                case null:
                    if (data == null)
                    {
                        return (400, Error("user", "missing"));
                    }
                    profile.Name = (string)data["name"] ?? profile.Name;
                    profile.Settings = data["settings"] as JObject ?? profile.Settings;
                    profile.ActiveNotifications = (int?)data["active_notifications"] ?? profile.ActiveNotifications;
                    profile.DefaultNotifications = (int?)data["default_notifications"] ?? profile.DefaultNotifications;
                    break;
                case "new_email":
                    // An empty address removes the e-mail; a new one waits for its confirmation.
                    value = (string)data?["new_email"];
                    if (string.IsNullOrEmpty(value))
                    {
                        profile.EmailAddress = profile.NewEmail = null;
                    }
                    else if (!value.Contains('@'))
                    {
                        return (400, Error("new_email", "invalid address"));
                    }
                    else
                    {
                        profile.NewEmail = string.Equals(value, profile.EmailAddress, StringComparison.OrdinalIgnoreCase) ? null : value;
                        SendEmailLink(profile);
                    }
                    break;
                case "new_phoneno":
                    value = (string)data?["new_phoneno"];
                    if (string.IsNullOrEmpty(value))
                    {
                        profile.PhoneNo = profile.NewPhoneNo = profile.PhoneCode = null;
                    }
                    else if (value.Count(char.IsDigit) < 9 || value.Any(c => !char.IsDigit(c) && c != '+' && c != ' '))
                    {
                        return (400, Error("new_phoneno", "invalid number"));
                    }
                    else
                    {
                        profile.NewPhoneNo = value;
                        profile.PhoneCode = SendCode(value);
                    }
                    break;
                case "new_phoneno_token":
                    if (profile.NewPhoneNo == null || (string)data?["new_phoneno_token"] != profile.PhoneCode)
                    {
                        return (400, Error("new_phoneno_token", "wrong code"));
                    }
                    profile.PhoneNo = profile.NewPhoneNo;
                    profile.NewPhoneNo = profile.PhoneCode = null;
                    break;
                case "new_email_token_resend":
                    if (profile.NewEmail == null)
                    {
                        return (400, Error("new_email", "nothing to confirm"));
                    }
                    SendEmailLink(profile);
                    break;
                case "new_phoneno_token_resend":
                    if (profile.NewPhoneNo == null)
                    {
                        return (400, Error("new_phoneno_token_resend", "nothing to confirm"));
                    }
                    profile.PhoneCode = SendCode(profile.NewPhoneNo);
                    break;
                case "register_mobile":
                    var mobile = data?["register_mobile"] as JObject;
                    if (string.IsNullOrEmpty((string)mobile?["token"]))
                    {
                        return (400, Error("register_mobile", "missing token"));
                    }
                    // A push token belongs to the user who registered it last.
                    foreach (var other in _profiles.Values)
                    {
                        foreach (var device in other.Mobiles.Where(m => (string)m.Value["token"] == (string)mobile["token"]).Select(m => m.Key).ToList())
                        {
                            other.Mobiles.Remove(device);
                        }
                    }
                    profile.Mobiles[(string)mobile["devicetoken"] ?? ""] = mobile;
                    break;
                default:
                    return (404, null);
            }
            return (200, new JObject { ["user"] = new JObject { ["status"] = 1 } });
        }

        (int, JObject) DefinitionRequest(User user, string method, int? id, JObject data, (int Offset, int Limit) page)
        {
            var alert = id == null ? null : _alerts.FirstOrDefault(a => a.Id == id && a.Login == user.Login);
            if (id != null && alert == null)
            {
                return (404, Error("id", "unknown alert definition"));
            }
            switch (method)
            {
                case "GET":
                    return (200, new JObject { ["alertdefinition"] = alert != null ? alert.ToJson()
                        : Slice(_alerts.Where(a => a.Login == user.Login).Select(a => a.ToJson()), page) });
                case "DELETE" when alert != null:
                    _alerts.Remove(alert);
                    return Ok(alert.Id);
                case "POST" when alert == null:
                case "PUT" when alert != null:
                    var errors = Validate(data, out Instrument instrument);
                    if (errors.Count > 0)
                    {
                        return (400, new JObject { ["error"] = new JObject { ["status"] = 0, ["errors"] = errors } });
                    }
                    var fields = (JObject)data.DeepClone();
                    fields.Remove("id");
                    fields["instrument"] = instrument.Short;
                    int channels = (int?)fields["notifications"] ?? 0;
                    fields["notifications"] = (channels & CloudUser.Window) != 0 ? channels | CloudUser.SpecificMessage : channels & ~CloudUser.SpecificMessage;
                    if (alert == null)
                    {
                        alert = new CloudAlert(++_lastAlertId, user.Login, fields);
                        _alerts.Add(alert);
                    }
                    else
                    {
                        alert.Set(fields);
                    }
                    return Ok(alert.Id);
                default:
                    return (404, null);
            }
        }

        static (int, JObject) Ok(int id)
        {
            return (200, new JObject { ["alertdefinition"] = new JObject { ["status"] = 1, ["id"] = id } });
        }

        JObject Validate(JObject data, out Instrument instrument)
        {
            var errors = new JObject();
            instrument = data == null ? null : Market.Find((string)data["isin"] ?? "");
            if (data == null)
            {
                errors["alertdefinition"] = "missing";
                return errors;
            }
            if (string.IsNullOrWhiteSpace((string)data["name"]))
            {
                errors["name"] = "empty";
            }
            if (instrument == null)
            {
                errors["isin"] = "unknown instrument";
            }
            int buy = (int?)data["buy_item_type"] ?? 0, sell = (int?)data["sell_item_type"] ?? 0;
            if (buy == 0 && sell == 0)
            {
                errors["buy_item_type"] = "no condition";
            }
            foreach (var side in new[] { "buy", "sell" })
            {
                int op = (int?)data[side + "_operator"] ?? -1;
                if ((int?)data[side + "_item_type"] > 0 && (op < 0 || op > 5))
                {
                    errors[side + "_operator"] = "unknown operator";
                }
            }
            return errors;
        }

        void OnTraded(Instrument instrument, Trade trade)
        {
            var pushes = new List<(string Login, byte[] Body)>();
            var fired = new List<string>();
            double? bid = Market.Offers(instrument, true, 1).Select(l => (double?)l.Price).FirstOrDefault();
            double? ask = Market.Offers(instrument, false, 1).Select(l => (double?)l.Price).FirstOrDefault();
            lock (_lock)
            {
                foreach (var alert in _alerts.Where(a => !a.Finished && a.Isin == instrument.Isin))
                {
                    int side = alert.Check(instrument, trade, bid, ask, out double value);
                    if (side < 0)
                    {
                        continue;
                    }
                    var now = DateTime.Now;
                    int eventId = ++_lastEventId;
                    _events.Add(new JObject
                    {
                        ["login"] = alert.Login,
                        ["id"] = eventId,
                        ["id_alert"] = alert.Id,
                        ["dt_server_send"] = new DateTimeOffset(now).ToUnixTimeSeconds(),
                        ["dt_source"] = new DateTimeOffset(trade.Time).ToUnixTimeSeconds(),
                        ["side"] = side,
                        ["value"] = value,
                        ["transaction_no"] = trade.No
                    });
                    pushes.Add((alert.Login, AlertPush.Generated(eventId, alert.Id, side == 0 ? 'B' : 'S', value, trade.No, now, trade.Time)));
                    fired.Add(alert.Login);
                    if (alert.Finished)
                    {
                        pushes.Add((alert.Login, AlertPush.DefinitionsChanged()));
                    }
                    Notify(alert, instrument, side, value, trade);
                }
            }
            if (fired.Count > 0)
            {
                Save();
            }
            pushes.ForEach(p => _rsql?.SendAlert(p.Login, p.Body));
            fired.ForEach(login => Fired?.Invoke(login, instrument.Short));
        }

        CloudUser Profile(User user)
        {
            if (!_profiles.TryGetValue(user.Login, out var profile))
            {
                profile = new CloudUser { Id = Users.Users.IndexOf(user) + 1, Login = user.Login, Name = user.Name };
                _profiles[user.Login] = profile;
            }
            return profile;
        }

        // "login:password", or "_key_<brand>:" + the trading token in URL-safe Base64.
        User Login(string credential)
        {
            int colon = credential?.IndexOf(':') ?? -1;
            if (colon < 0)
            {
                return null;
            }
            string name = credential.Substring(0, colon), secret = credential.Substring(colon + 1);
            if (!name.StartsWith("_key_"))
            {
                return Users.Check(name, secret);
            }
            string base64 = secret.Replace('-', '+').Replace('_', '/');
            try
            {
                return Users.FromToken(Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='))));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        string Issue(User user)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (_lock)
            {
                _tokens[token] = (user, DateTime.UtcNow + TokenLifetime);
            }
            return token;
        }

        User FromToken(string credential)
        {
            if (credential == null || !credential.StartsWith("_token:"))
            {
                return null;
            }
            lock (_lock)
            {
                return _tokens.TryGetValue(credential.Substring(7), out var entry) && entry.Expires > DateTime.UtcNow ? entry.User : null;
            }
        }

        // The decoded Basic credential, or null.
        static string Credential(HttpContext ctx)
        {
            string header = ctx.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic "))
            {
                return null;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        static (int Offset, int Limit) Page(HttpContext ctx)
        {
            int.TryParse(ctx.Request.Query["offset"], out int offset);
            return int.TryParse(ctx.Request.Query["limit"], out int limit) && limit > 0 ? (offset, limit) : (0, int.MaxValue);
        }

        static JArray Slice(IEnumerable<JObject> items, (int Offset, int Limit) page)
        {
            return new JArray(items.Skip(page.Offset).Take(page.Limit));
        }

        static JObject Error(string field, string message)
        {
            return new JObject { ["error"] = new JObject { ["status"] = 0, ["errors"] = new JObject { [field] = message } } };
        }

        string SendCode(string phoneNo)
        {
            string code = Random.Shared.Next(100000, 1000000).ToString();
            SendSms(phoneNo, code);
            return code;
        }

        // An SMS goes to standard error, where the phone's user reads it.
        void SendSms(string phoneNo, string text)
        {
            Sms.Add((phoneNo, text));
            Console.Error.WriteLine("alerts cloud: SMS to {0}: {1}", phoneNo, text);
        }

        void SendMail(string to, string subject, string body)
        {
            const string from = "alerts@cloud.example";
            Mail?.Store(new SmtpMail { From = from, To = { to }, Data = Encoding.UTF8.GetBytes(
                $"From: {from}\r\nTo: {to}\r\nSubject: {subject}\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n{body}\r\n") });
        }

        // A pending address gets a new link; opening it confirms the address.
        void SendEmailLink(CloudUser profile)
        {
            if (profile.NewEmail != null)
            {
                profile.EmailCode = Guid.NewGuid().ToString("N");
                SendMail(profile.NewEmail, "Potwierdzenie adresu e-mail", "Potwierdź adres e-mail, otwierając link: " + BaseUrl + "confirm/" + profile.EmailCode);
            }
        }

        bool ConfirmEmail(string code)
        {
            lock (_lock)
            {
                var profile = _profiles.Values.FirstOrDefault(p => p.NewEmail != null && p.EmailCode == code);
                if (profile != null)
                {
                    profile.EmailAddress = profile.NewEmail;
                    profile.NewEmail = profile.EmailCode = null;
                    Save();
                }
                return profile != null;
            }
        }

        // The event by the alert's e-mail, SMS and push channels, to the user's confirmed address and number.
        void Notify(CloudAlert alert, Instrument instrument, int side, double value, Trade trade)
        {
            int channels = (int?)alert.Data["notifications"] ?? 0;
            if (!_profiles.TryGetValue(alert.Login, out var profile))
            {
                return;
            }
            string name = (string)alert.Data["name"], text = $"{instrument.Short} {(side == 0 ? "kupno" : "sprzedaż")} {value.ToString("F" + instrument.Precision, System.Globalization.CultureInfo.InvariantCulture)} ({trade.Time:HH:mm:ss})";
            if ((channels & CloudUser.Email) != 0 && profile.EmailAddress != null)
            {
                SendMail(profile.EmailAddress, "Alert " + name, name + ": " + text);
            }
            if ((channels & CloudUser.Sms) != 0 && profile.PhoneNo != null)
            {
                SendSms(profile.PhoneNo, name + ": " + text);
            }
            // With the data keys the app's messaging service reads; type 2: an alert fired.
            foreach (var mobile in profile.Mobiles.Values.Where(m => (channels & CloudUser.Push) != 0))
            {
                Fcm?.Send((string)mobile["token"], new Dictionary<string, string>
                {
                    ["icon"] = "icon", ["title"] = name, ["body"] = text, ["tag"] = "alert" + alert.Id, ["type"] = "2"
                });
            }
        }

        static async Task Reply(HttpContext ctx, int status, JObject json)
        {
            ctx.Response.StatusCode = status;
            if (json != null)
            {
                ctx.Response.ContentType = "application/json";
                await ctx.Response.WriteAsync(json.ToString(Formatting.None));
            }
        }
    }
}

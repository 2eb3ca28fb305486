// Stand-in for the WAS feed: one client's websocket. The client authorizes with its token
// ("auth"), gets authinfo and hello, asks for the source structure, the instrument list and
// instrument info, subscribes, and then gets a data message for every trade of a subscribed
// instrument on the shared MarketState.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Market;

namespace Servers.Was
{
    public class WasFeedSession
    {
        // Seconds the authorization holds; the client authorizes again before it ends.
        const int AuthTtl = 3600;

        readonly WasServer _server;
        readonly WebSocket _socket;
        readonly Channel<string> _outbox = Channel.CreateUnbounded<string>();
        readonly ConcurrentDictionary<string, Instrument> _subscribed = new ConcurrentDictionary<string, Instrument>();
        readonly ConcurrentDictionary<string, int> _offers = new ConcurrentDictionary<string, int>();
        bool _authorized;

        public WasFeedSession(WasServer server, WebSocket socket)
        {
            _server = server;
            _socket = socket;
        }

        public async Task Run(CancellationToken cancel)
        {
            _server.Market.Traded += OnTraded;
            Task sending = SendLoop();
            var buffer = new byte[4096];
            var message = new List<byte>();
            try
            {
                while (_socket.State == WebSocketState.Open)
                {
                    var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.AddRange(buffer.Take(result.Count));
                    if (result.EndOfMessage)
                    {
                        string text = Encoding.UTF8.GetString(message.ToArray());
                        message.Clear();
                        if (!Handle(text))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            finally
            {
                _server.Market.Traded -= OnTraded;
                _outbox.Writer.TryComplete();
                await sending;
            }
            if (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseReceived)
            {
                try
                {
                    await _socket.CloseOutputAsync(_authorized ? WebSocketCloseStatus.NormalClosure : WebSocketCloseStatus.PolicyViolation, "", CancellationToken.None);
                }
                catch (WebSocketException)
                {
                }
            }
        }

        // False ends the session.
        bool Handle(string text)
        {
            JObject request;
            try
            {
                request = JObject.Parse(text);
            }
            catch (JsonException)
            {
                Error(null, 1, "invalid message");
                return true;
            }
            string op = (string)request["op"];
            string reqId = (string)request["reqId"];
            if (op == "auth")
            {
                return Authorize((string)request["key"]);
            }
            if (!_authorized)
            {
                Error(reqId, 2, "not authorized");
                return false;
            }
            switch (op)
            {
                case "getSourceStructure":
                    var structure = new JObject();
                    foreach (string source in Sources(request["source"]))
                    {
                        var categories = new JObject();
                        foreach (string category in Served(source).Select(WasJson.Category).Distinct())
                        {
                            categories[category] = new JObject { ["name"] = category, ["template"] = category, ["variables"] = new JArray(WasJson.Variables(category)) };
                        }
                        structure[source] = new JObject { ["source"] = source, ["id"] = _server.Sources.IndexOf(source) + 1, ["name"] = source, ["fullname"] = source, ["fullname_en"] = source, ["categories"] = categories };
                    }
                    Send(new JObject { ["op"] = "sourceStructure", ["source"] = new JArray(Sources(request["source"])), ["sourceStructure"] = structure });
                    break;
                case "getInstrumentList":
                    var list = new JObject();
                    foreach (var instrument in Sources(request["source"]).SelectMany(Served))
                    {
                        list[WasJson.Code(instrument)] = WasJson.Instrument(instrument);
                    }
                    Send(new JObject { ["op"] = "instrumentList", ["source"] = new JArray(Sources(request["source"])), ["instrumentList"] = list, ["reqId"] = reqId ?? "" });
                    break;
                case "getInstrumentInfo":
                    var found = _server.FindByCode((string)request["id"]);
                    if (found == null)
                    {
                        Error(reqId, 4, "unknown instrument");
                    }
                    else
                    {
                        Send(new JObject { ["op"] = "instrumentInfo", ["instrumentInfo"] = WasJson.Instrument(found), ["reqId"] = reqId });
                    }
                    break;
                case "subscribe":
                    Subscribe(request["data"] as JObject, reqId);
                    break;
                default:
                    Error(reqId, 1, "unknown op " + op);
                    break;
            }
            return true;
        }

        bool Authorize(string key)
        {
            if (_server.CheckKey(key) == null)
            {
                Error(null, 2, "authorization refused");
                return false;
            }
            bool first = !_authorized;
            _authorized = true;
            var sources = new JObject();
            foreach (string source in _server.Sources)
            {
                sources[source] = new JObject { ["aggregations"] = new JArray("m1", "m10", "h1", "eod"), ["offers"] = 0, ["rt"] = true };
            }
            Send(new JObject { ["op"] = "authinfo", ["authinfo"] = new JObject { ["sources"] = sources, ["ttl"] = AuthTtl, ["expire"] = WasJson.Unix(DateTime.Now.AddSeconds(AuthTtl)) } });
            if (first)
            {
                var hello = new JObject();
                foreach (string source in _server.Sources)
                {
                    DateTime last = Served(source).Select(i => i.LastTime).DefaultIfEmpty().Max();
                    hello[source] = new JObject
                    {
                        ["source"] = source,
                        ["session"] = WasJson.Iso(_server.Market.SessionDate),
                        ["sessionActive"] = true,
                        ["dt"] = last == default ? 0 : (int)(DateTime.Now - last).TotalSeconds,
                        ["timezone"] = TimeZoneInfo.Local.Id,
                        ["offset"] = (int)TimeZoneInfo.Local.GetUtcOffset(_server.Market.SessionDate).TotalMinutes,
                        ["sync"] = "ok"
                    };
                }
                Send(new JObject { ["op"] = "hello", ["source"] = hello });
            }
            return true;
        }

        // data: {"MARKET:ISIN": {..., "trades": from}} subscribes, {"MARKET:ISIN": false} stops.
        // trades: a record number sends today's trades from it on, -n the last n, none nothing;
        // offers: the order book's depth sent with each quote, none no book.
        void Subscribe(JObject data, string reqId)
        {
            foreach (var item in data?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var instrument = _server.FindByCode(item.Name);
                if (instrument == null)
                {
                    Error(reqId, 4, "unknown instrument " + item.Name);
                    continue;
                }
                if (item.Value.Type == JTokenType.Boolean && !(bool)item.Value)
                {
                    _subscribed.TryRemove(item.Name, out _);
                    continue;
                }
                _subscribed[item.Name] = instrument;
                _offers[item.Name] = item.Value["offers"]?.Type == JTokenType.Integer ? (int)item.Value["offers"] : 0;
                var today = _server.Market.TodayTrades(instrument);
                var from = item.Value["trades"];
                IEnumerable<Trade> trades = Enumerable.Empty<Trade>();
                if (from != null && from.Type == JTokenType.Integer)
                {
                    int n = (int)from;
                    trades = n >= 0 ? today.Where(t => t.No - 1 >= n) : today.Skip(Math.Max(0, today.Count + n));
                }
                Send(new JObject { ["op"] = "data", ["data"] = new JObject { [item.Name] = WasJson.Quote(_server.Market, instrument, trades, _offers[item.Name]) } });
            }
        }

        void OnTraded(Instrument instrument, Trade trade)
        {
            string code = WasJson.Code(instrument);
            if (_subscribed.ContainsKey(code))
            {
                Send(new JObject { ["op"] = "data", ["data"] = new JObject { [code] = WasJson.Quote(_server.Market, instrument, new[] { trade }, _offers.GetValueOrDefault(code)) } });
            }
        }

        // The sources asked for (all when none), less the unknown ones.
        List<string> Sources(JToken requested)
        {
            var all = _server.Sources;
            return requested is JArray array && array.Count > 0 ? array.Select(s => (string)s).Where(all.Contains).ToList() : all;
        }

        IEnumerable<Instrument> Served(string source)
        {
            return _server.Market.Instruments.Where(i => i.MarketName == source);
        }

        void Error(string reqId, int code, string text)
        {
            Send(new JObject { ["op"] = "error", ["reqId"] = reqId ?? "", ["code"] = code, ["text"] = text });
        }

        void Send(JObject message)
        {
            _outbox.Writer.TryWrite(message.ToString(Formatting.None));
        }

        async Task SendLoop()
        {
            try
            {
                await foreach (string message in _outbox.Reader.ReadAllAsync())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
            {
            }
        }
    }
}

// Stand-in for the WAS quote servers (feed websocket, the rest/user cookie endpoint, the history
// REST and the corporate-operations REST), on 127.0.0.1. Serves the foreign (non-GPW) instruments
// of the shared MarketState to the users of the shared UserStore.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Servers.Market;
using Servers.Users;

namespace Servers.Was
{
    public class WasServer
    {
        public const string FeedTarget = "/ws/feed/";

        readonly ConcurrentDictionary<string, User> _wasIds = new ConcurrentDictionary<string, User>();
        readonly ConcurrentDictionary<string, User> _historyTokens = new ConcurrentDictionary<string, User>();
        WebApplication _app;

        public MarketState Market { get; }
        public UserStore Users { get; }
        // The Bearer key the operations endpoint accepts.
        public string OperationsKey { get; }

        public string FeedAddress { get; private set; }
        public string CookieAddress { get; private set; }
        public string HistoryAddress { get; private set; }
        public string OperationsAddress { get; private set; }

        // A WAS source is a market; the foreign ones are served.
        public List<string> Sources => Market.Instruments.Select(i => i.MarketName).Where(m => m != "GPW").Distinct().ToList();

        public WasServer(MarketState market, UserStore users, string operationsKey)
        {
            Market = market;
            Users = users;
            OperationsKey = operationsKey;
        }

        public void Start()
        {
            _app = LoopbackWeb.Create();
            _app.UseWebSockets();
            var rest = new WasRest(this);
            _app.MapGet("/rest/user", rest.Cookie);
            _app.MapPost("/rest/token", rest.Token);
            _app.MapDelete("/rest/token", rest.DeleteToken);
            _app.MapGet("/rest/stockquotes/{code}", rest.StockQuotes);
            _app.MapGet("/api/instruments", rest.Operations);
            _app.Map(FeedTarget, Feed);
            _app.StartAsync().GetAwaiter().GetResult();
            string address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            int port = new Uri(address).Port;
            FeedAddress = $"ws://127.0.0.1:{port}{FeedTarget}";
            CookieAddress = $"http://127.0.0.1:{port}/rest/user";
            HistoryAddress = $"http://127.0.0.1:{port}/rest";
            OperationsAddress = $"http://127.0.0.1:{port}/api/instruments";
        }

        public void Stop()
        {
            _app?.StopAsync().GetAwaiter().GetResult();
            _app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _app = null;
        }

        // The websocket opens only with the WASID cookie that the rest/user endpoint gave.
        async System.Threading.Tasks.Task Feed(HttpContext context)
        {
            string wasId = context.Request.Cookies["WASID"];
            if (!context.WebSockets.IsWebSocketRequest || wasId == null || !_wasIds.ContainsKey(wasId))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            using var end = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, _app.Lifetime.ApplicationStopping);
            await new WasFeedSession(this, socket).Run(end.Token);
        }

        // "user:password" where the password is the base64url of the token's UTF-8 bytes, as the
        // client's settings build it; the user the trading server gave the token to, or null.
        public User CheckKey(string key)
        {
            int colon = key?.IndexOf(':') ?? -1;
            if (colon < 0)
            {
                return null;
            }
            try
            {
                return Users.FromToken(Encoding.UTF8.GetString(FromBase64Url(key.Substring(colon + 1))));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        // The "user:password" of a Basic Authorization header, or null.
        public static string BasicCredentials(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                return Encoding.UTF8.GetString(FromBase64Url(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static byte[] FromBase64Url(string text)
        {
            string plain = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(plain.PadRight(plain.Length + (4 - plain.Length % 4) % 4, '='));
        }

        public string NewWasId(User user)
        {
            string id = Guid.NewGuid().ToString("N");
            _wasIds[id] = user;
            return id;
        }

        public string NewHistoryToken(User user)
        {
            string token = Guid.NewGuid().ToString("N");
            _historyTokens[token] = user;
            return token;
        }

        public User HistoryUser(string token)
        {
            return token != null && _historyTokens.TryGetValue(token, out var user) ? user : null;
        }

        public void RevokeHistoryToken(string token)
        {
            _historyTokens.TryRemove(token, out _);
        }

        // "MARKET:ISIN" of a served instrument, or null.
        public Instrument FindByCode(string code)
        {
            string[] parts = (code ?? "").Split(':');
            return parts.Length == 2 && Sources.Contains(parts[0].ToUpperInvariant()) ? Market.Find(parts[1], parts[0]) : null;
        }
    }
}

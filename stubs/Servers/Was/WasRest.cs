// Stand-in for the WAS REST endpoints: rest/user (the WASID cookie), the history REST (token,
// stockquotes, echoing X-Client-Request-ID) and the corporate-operations endpoint.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Market;

namespace Servers.Was
{
    public class WasRest
    {
        const string RequestIdHeader = "X-Client-Request-ID";

        readonly WasServer _server;

        public WasRest(WasServer server)
        {
            _server = server;
        }

        // GET rest/user with Basic "user:<base64url token>" gives the WASID of the feed.
        public Task Cookie(HttpContext context)
        {
            var user = _server.CheckKey(WasServer.BasicCredentials(context.Request));
            if (user == null)
            {
                return Status(context, StatusCodes.Status401Unauthorized);
            }
            return Json(context, new JObject { ["user"] = new JObject { ["login"] = user.Login, ["wasid"] = _server.NewWasId(user) } });
        }

        // POST rest/token with the same Basic credentials gives the history token.
        public Task Token(HttpContext context)
        {
            var user = _server.CheckKey(WasServer.BasicCredentials(context.Request));
            if (user == null)
            {
                return Status(context, StatusCodes.Status401Unauthorized);
            }
            return Json(context, new JObject { ["token"] = _server.NewHistoryToken(user) });
        }

        // DELETE rest/token: revokes the token named by the Basic "_token:<token>", if any.
        public Task DeleteToken(HttpContext context)
        {
            string token = HistoryToken(context.Request);
            if (token != null)
            {
                _server.RevokeHistoryToken(token);
            }
            return Json(context, new JObject());
        }

        // GET rest/stockquotes/MARKET:ISIN?type=eod|trades|m1|m10|h1[&dt_from=Y-M-D&dt_to=Y-M-D]
        public Task StockQuotes(HttpContext context)
        {
            if (_server.HistoryUser(HistoryToken(context.Request)) == null)
            {
                return Status(context, StatusCodes.Status401Unauthorized);
            }
            Instrument instrument = _server.FindByCode((string)context.Request.RouteValues["code"]);
            if (instrument == null)
            {
                return Status(context, StatusCodes.Status404NotFound);
            }
            int interval;
            switch (context.Request.Query["type"].ToString())
            {
                case "eod": interval = 1440; break;
                case "h1": interval = 60; break;
                case "m10": interval = 10; break;
                case "m1": interval = 1; break;
                case "trades": interval = 0; break;
                default: return Status(context, StatusCodes.Status400BadRequest);
            }
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            if (interval != 1440 && !(TryDate(context.Request.Query["dt_from"], out from) && TryDate(context.Request.Query["dt_to"], out to)))
            {
                return Status(context, StatusCodes.Status400BadRequest);
            }
            var entries = new JArray(_server.Market.History(instrument, interval, from, to).Select(c => interval == 0
                ? new JObject { ["t"] = WasJson.Unix(c.Time), ["p"] = c.Close, ["v"] = c.Volume }
                : new JObject { ["t"] = WasJson.Unix(c.Time), ["o"] = c.Open, ["m"] = c.Low, ["x"] = c.High, ["c"] = c.Close, ["l"] = c.Volume }));
            context.Response.Headers[RequestIdHeader] = context.Request.Headers[RequestIdHeader];
            return Json(context, entries);
        }

        // GET api/instruments?filters[markets][name][$eq]=MARKET&filters[isin][$eq]=ISIN with the
        // Bearer key. The stand-in market has no corporate operations, so the list is empty.
        public Task Operations(HttpContext context)
        {
            if (context.Request.Headers.Authorization.ToString() != "Bearer " + _server.OperationsKey)
            {
                return Status(context, StatusCodes.Status401Unauthorized);
            }
            string market = context.Request.Query["filters[markets][name][$eq]"];
            string isin = context.Request.Query["filters[isin][$eq]"];
            var instrument = _server.FindByCode(market + ":" + isin);
            var data = new JArray();
            if (instrument != null)
            {
                data.Add(new JObject
                {
                    ["id"] = _server.Market.Instruments.IndexOf(instrument) + 1,
                    ["attributes"] = new JObject
                    {
                        ["isin"] = instrument.Isin,
                        ["createdAt"] = instrument.Trades[0].Time,
                        ["updatedAt"] = _server.Market.SessionDate,
                        ["operations"] = new JArray()
                    }
                });
            }
            return Json(context, new JObject { ["data"] = data });
        }

        static string HistoryToken(HttpRequest request)
        {
            string credentials = WasServer.BasicCredentials(request);
            return credentials != null && credentials.StartsWith("_token:") ? credentials.Substring(7) : null;
        }

        static bool TryDate(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        static Task Status(HttpContext context, int status)
        {
            context.Response.StatusCode = status;
            return Task.CompletedTask;
        }

        static Task Json(HttpContext context, JToken body)
        {
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body.ToString(Formatting.None));
        }
    }
}

// Stand-in servers: the playlist part of the YouTube Data API v3, on 127.0.0.1 and a free port,
// base <BaseUrl> = http://127.0.0.1:<port>/youtube/v3/. GET playlists?part=snippet&id=<ids,
// comma-separated>&key= gives the known playlists among the ids (none is not an error); GET
// playlistItems?part=snippet&playlistId=&maxResults=(0..50, default 5)&pageToken=&key= gives one
// page of the playlist's videos with nextPageToken/prevPageToken. Playlists and videos come from
// Data/youtube.json, dated "daysAgo" days before the load. A missing key gives 403, a key other
// than ApiKey (when set) 400, a bad parameter 400 and an unknown playlist 404, each with an
// {"error":{"code","message","errors":[{"reason"}]}} body as the real API gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Market;

namespace Servers.Youtube
{
    public class YoutubeServer
    {
        WebApplication _app;

        public List<YoutubePlaylist> Playlists { get; }

        // When set, the only key accepted; else any non-empty key is.
        public string ApiKey { get; set; }

        public string BaseUrl { get; private set; }

        public YoutubeServer(string dataDir = null)
        {
            string path = Path.Combine(dataDir ?? MarketState.DataDir, "youtube.json");
            Playlists = JObject.Parse(File.ReadAllText(path))["playlists"].ToObject<List<YoutubePlaylist>>();
            DateTime now = DateTime.UtcNow;
            foreach (var playlist in Playlists)
            {
                playlist.PublishedAt = now.AddDays(-playlist.DaysAgo);
                playlist.Videos.ForEach(v => v.PublishedAt = now.AddDays(-v.DaysAgo));
            }
        }

        public string Start()
        {
            _app = LoopbackWeb.Create();
            _app.Run(Handle);
            _app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = _app.Urls.First().TrimEnd('/') + "/youtube/v3/";
            return BaseUrl;
        }

        public void Stop()
        {
            _app?.StopAsync().GetAwaiter().GetResult();
        }

        async Task Handle(HttpContext ctx)
        {
            IQueryCollection query = ctx.Request.Query;
            string key = query["key"];
            string resource = ctx.Request.Path.Value.StartsWith("/youtube/v3/") ? ctx.Request.Path.Value.Substring(12) : null;
            (int Status, JObject Json) reply;
            // Only GET on playlists and playlistItems is served here, and anything else gets 404;
            // the real API also takes POST, PUT and DELETE on both resources.
            if (ctx.Request.Method != "GET" || (resource != "playlists" && resource != "playlistItems"))
            {
                reply = Error(404, "notFound", "Not Found");
            }
            else if (string.IsNullOrEmpty(key))
            {
                reply = Error(403, "forbidden", "The request is missing a valid API key.");
            }
            else if (ApiKey != null && key != ApiKey)
            {
                reply = Error(400, "keyInvalid", "API key not valid. Please pass a valid API key.");
            }
            else if (!((string)query["part"] ?? "").Split(',').Contains("snippet"))
            {
                // A part without snippet, such as part=id alone, gets 400 in this stub, while the
                // real API accepts any valid part value.
                reply = Error(400, "invalidPart", "part must include snippet");
            }
            else
            {
                reply = resource == "playlists" ? PlaylistsAnswer(query["id"]) : ItemsAnswer(query["playlistId"], query["maxResults"], query["pageToken"]);
            }
            ctx.Response.StatusCode = reply.Status;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(reply.Json.ToString(Formatting.None));
        }

        (int, JObject) PlaylistsAnswer(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                // Only the id filter is served here, so a request using channelId or mine gets
                // this 400, though the real API accepts both filters.
                return Error(400, "missingRequiredParameter", "No filter selected. Expected one of: id, channelId, mine");
            }
            var wanted = ids.Split(',');
            var items = Playlists.Where(p => wanted.Contains(p.Id)).Select(p => new JObject
            {
                ["kind"] = "youtube#playlist",
                ["id"] = p.Id,
                ["snippet"] = new JObject { ["publishedAt"] = Date(p.PublishedAt), ["title"] = p.Title },
            }).ToList();
            return (200, Page("youtube#playlistListResponse", items, items.Count, items.Count));
        }

        (int, JObject) ItemsAnswer(string playlistId, string maxResults, string pageToken)
        {
            int max = 5, offset = 0;
            if (maxResults != null && (!int.TryParse(maxResults, out max) || max < 0 || max > 50))
            {
                return Error(400, "invalidParameter", "maxResults must be between 0 and 50");
            }
            // Page tokens here are "P" followed by an item offset, so offset 5 with maxResults 5
            // on a playlist of more than ten videos gives nextPageToken P10; the real API's page
            // tokens are opaque strings.
            if (pageToken != null && (!pageToken.StartsWith("P") || !int.TryParse(pageToken.Substring(1), out offset) || offset < 0))
            {
                return Error(400, "invalidPageToken", "The request specifies an invalid page token.");
            }
            var playlist = Playlists.FirstOrDefault(p => p.Id == playlistId);
            if (playlist == null)
            {
                return Error(404, "playlistNotFound", "The playlist identified with the request's playlistId parameter cannot be found.");
            }
            // Item ids here are the playlist id and the video id joined by a dot, and a snippet
            // carries only publishedAt, title, playlistId, position and resourceId; the real API
            // gives an opaque item id and also channel, description and thumbnail fields.
            var items = playlist.Videos.Skip(offset).Take(max).Select((v, n) => new JObject
            {
                ["kind"] = "youtube#playlistItem",
                ["id"] = playlist.Id + "." + v.VideoId,
                ["snippet"] = new JObject
                {
                    ["publishedAt"] = Date(v.PublishedAt),
                    ["title"] = v.Title,
                    ["playlistId"] = playlist.Id,
                    ["position"] = offset + n,
                    ["resourceId"] = new JObject { ["kind"] = "youtube#video", ["videoId"] = v.VideoId },
                },
            }).ToList();
            JObject page = Page("youtube#playlistItemListResponse", items, playlist.Videos.Count, max);
            if (max > 0 && offset + max < playlist.Videos.Count)
            {
                page["nextPageToken"] = "P" + (offset + max);
            }
            if (offset > 0)
            {
                page["prevPageToken"] = "P" + Math.Max(0, offset - max);
            }
            return (200, page);
        }

        static JObject Page(string kind, List<JObject> items, int total, int perPage)
        {
            return new JObject
            {
                ["kind"] = kind,
                ["pageInfo"] = new JObject { ["totalResults"] = total, ["resultsPerPage"] = perPage },
                ["items"] = new JArray(items),
            };
        }

        static string Date(DateTime utc) => utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        static (int, JObject) Error(int code, string reason, string message)
        {
            return (code, new JObject
            {
                ["error"] = new JObject
                {
                    ["code"] = code,
                    ["message"] = message,
                    ["errors"] = new JArray(new JObject { ["reason"] = reason, ["message"] = message }),
                },
            });
        }
    }
}

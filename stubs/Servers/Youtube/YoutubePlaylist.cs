// Stand-in servers: one stand-in YouTube playlist (loaded from Data/youtube.json), videos in
// playlist order.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Servers.Youtube
{
    public class YoutubePlaylist
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("daysAgo")] public double DaysAgo { get; set; }
        [JsonProperty("videos")] public List<YoutubeVideo> Videos { get; set; } = new List<YoutubeVideo>();

        [JsonIgnore] public DateTime PublishedAt { get; internal set; }
    }
}

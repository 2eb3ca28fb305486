// Stand-in servers: one video of a stand-in YouTube playlist (loaded from Data/youtube.json).
using System;
using Newtonsoft.Json;

namespace Servers.Youtube
{
    public class YoutubeVideo
    {
        [JsonProperty("videoId")] public string VideoId { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("daysAgo")] public double DaysAgo { get; set; }

        // DaysAgo before the moment the data was loaded.
        [JsonIgnore] public DateTime PublishedAt { get; internal set; }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Youtube
{
    /// <summary>
    /// One page of a playlistItems answer (part=snippet).
    /// </summary>
    public class PlayListItems
    {
        private const int PAGE_SIZE = 50;

        public string nextPageToken;
        public List<Item> items;

        /// <summary>
        /// Reads every page of the playlist and keeps the videos published after the given time.
        /// A failed request throws, so a caller never takes a partial list for the whole one.
        /// </summary>
        public static async Task<List<Item>> CollectAllItem(string playlistId, string apiKey, DateTime publishedAfter)
        {
            List<Item> result = new List<Item>();
            string pageToken = null;
            do
            {
                string query = "playlistItems?part=snippet&maxResults=" + PAGE_SIZE + "&playlistId=" + Uri.EscapeDataString(playlistId) + "&key=" + Uri.EscapeDataString(apiKey);
                if (pageToken != null)
                {
                    query += "&pageToken=" + Uri.EscapeDataString(pageToken);
                }
                PlayListItems page = await YoutubeApi.GetAsync<PlayListItems>(query).ConfigureAwait(false);
                result.AddRange((page?.items ?? new List<Item>()).FindAll((item) => item.snippet?.resourceId != null && item.snippet.publishedAt > publishedAfter));
                pageToken = string.IsNullOrEmpty(page?.nextPageToken) ? null : page.nextPageToken;
            }
            while (pageToken != null);
            return result;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Youtube
{
    /// <summary>
    /// A playlists answer (part=snippet): items[0] is the playlist with its id and title.
    /// </summary>
    public class PlayListDetails
    {
        public List<Item> items;

        /// <summary>
        /// Null when the request fails or no playlist has this id.
        /// </summary>
        public static async Task<PlayListDetails> GetDetails(string playlistId, string apiKey)
        {
            try
            {
                PlayListDetails details = await YoutubeApi.GetAsync<PlayListDetails>("playlists?part=snippet&id=" + Uri.EscapeDataString(playlistId) + "&key=" + Uri.EscapeDataString(apiKey)).ConfigureAwait(false);
                return details?.items?.Count > 0 ? details : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

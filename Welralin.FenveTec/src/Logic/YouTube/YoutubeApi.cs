using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Youtube
{
    /// <summary>
    /// GET requests to the YouTube Data API v3; answers are read into the lower-case DTOs of this
    /// namespace, with dates in local time.
    /// </summary>
    public static class YoutubeApi
    {
        private static readonly HttpClient _client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings() { DateTimeZoneHandling = DateTimeZoneHandling.Local };

        /// <summary>
        /// Base address of the API; must end with a slash.
        /// </summary>
        public static Uri BaseAddress { get; set; } = new Uri("https://www.googleapis.com/youtube/v3/");

        /// <summary>
        /// Throws when the request fails or the answer is not a success.
        /// </summary>
        internal static async Task<T> GetAsync<T>(string query)
        {
            using (HttpResponseMessage response = await _client.GetAsync(new Uri(BaseAddress, query)).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(json, _settings);
            }
        }
    }
}

using System;

namespace Youtube
{
    /// <summary>
    /// A playlist or a playlist item of an answer.
    /// </summary>
    public class Item
    {
        public string id;
        public Snippet snippet;

        public string GenerateVideoUrl()
        {
            return "https://www.youtube.com/watch?v=" + Uri.EscapeDataString(snippet?.resourceId?.videoId ?? "");
        }

        /// <summary>
        /// The medium thumbnail, else the high or default one; null when there is none.
        /// </summary>
        public Uri GenerateThumbnailUri()
        {
            foreach (string size in new[] { "medium", "high", "default" })
            {
                if (snippet?.thumbnails != null && snippet.thumbnails.TryGetValue(size, out Thumbnail thumbnail) && Uri.TryCreate(thumbnail?.url, UriKind.Absolute, out Uri uri))
                {
                    return uri;
                }
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;

namespace Youtube
{
    /// <summary>
    /// The snippet part of a playlist or playlist item; thumbnails are keyed by size name.
    /// </summary>
    public class Snippet
    {
        public DateTime publishedAt;
        public string title;
        public ResourceId resourceId;
        public Dictionary<string, Thumbnail> thumbnails;
    }
}

/*
 * Holds one YouTube playlist entry for display: its id, title, formatted publish date and a
 * thumbnail loaded through the shared remote image cache. The item registers itself as a cache
 * client, so ImageUpdated can reload the texture and show the play icon. Dispose unregisters it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Welralin.CommonUi;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Misc;
using System;

namespace Welralin.FenveTec.DataObject
{
    public class VideoCommentItem : ICacheClient, IDisposable
    {
        private readonly Uri _thumbnailUri;
        private readonly string _url;
        private readonly DateTime _publishDate;
        public readonly string Title;
        public readonly string PublihDate;

        public readonly string Id;

        public readonly SharedValue<Texture2D> ThumbnailImage = new SharedValue<Texture2D>();
        public readonly SharedValue<bool> ShowPlayIcon = new SharedValue<bool>(false);
        public Uri ThumbnailUri { get { return _thumbnailUri; } }

        public VideoCommentItem(Youtube.Item item)
        {
            Id = item.snippet.resourceId.videoId;
            Title = item.snippet.title;
            _publishDate = item.snippet.publishedAt;
            PublihDate = _publishDate.ToString("dd.MM.yyyy HH:mm:ss");
            _url = item.GenerateVideoUrl();
            _thumbnailUri = item.GenerateThumbnailUri();
            if (_thumbnailUri != null)
            {
                // Only a non-null thumbnail URI is registered; otherwise ThumbnailImage stays null
                // and no cache registration is made.
                ThumbnailImage.Value = Singleton<RemoteImageCache>.Instance.RegisterClient(_thumbnailUri, this);
            }

        }

        void ICacheClient.ImageUpdated()
        {
            // Called by the cache through ICacheClient. It asks the cache again for the texture at
            // the same URI and only then shows the play icon.
            ThumbnailImage.Value = Singleton<RemoteImageCache>.Instance.RegisterClient(_thumbnailUri, this);
            ShowPlayIcon.Value = true;
        }

        public void VideoClick()
        {
            Platform.PlayYoutubeVideo(Id);
        }

        public void Dispose()
        {
            Singleton<RemoteImageCache>.Instance.RemoveClient(this);
        }

        public int CompareTo(VideoCommentItem other) { return _publishDate.CompareTo(other._publishDate); }

        internal bool HasTheSameId(Youtube.Item item)
        {
            // Compares video ids ignoring case; a null item, snippet or videoId gives false.
            return item?.snippet?.resourceId.videoId?.Equals(this.Id, StringComparison.OrdinalIgnoreCase) ?? false;
        }
    }
}

/*
 * Turns a video playlist into a tile. The constructor registers with the remote image cache for
 * the thumbnail and fills in the title and a localized movie count. The cache then calls
 * ImageUpdated whenever the thumbnail changes. Clicks are passed to the owner, CompareTo puts the
 * all-playlists entry first, and Dispose unregisters from the cache.
 */
using Microsoft.Xna.Framework.Graphics;
using Welralin.FenveTec.Controllers;
using Welralin.CommonUi;
using Sitana.Framework.Cs;
using Sitana.Framework.Misc;
using Sitana.Framework.Ui.Core;
using System;

namespace Welralin.FenveTec.DataObject
{
    /// <summary>
    /// A playlist tile; clicks are passed to the owner.
    /// </summary>
    public class VideoPlayListItem : ICacheClient, IDisposable
    {
        /// <summary>
        /// Implemented by the code that lists the tiles; it receives the playlist of the tile that
        /// was clicked.
        /// </summary>
        public interface VideoPlayListItemOwner
        {
            void OnClick(VideoCommentsController.PlayList playlist);
        }

        private VideoPlayListItemOwner _owner;
        private VideoCommentsController.PlayList _playList;

        public readonly SharedString Title = new SharedString();
        public readonly SharedString MovieCount = new SharedString();

        public readonly SharedValue<Texture2D> ThumbnailImage = new SharedValue<Texture2D>();

        public VideoPlayListItem(VideoPlayListItemOwner owner, VideoCommentsController.PlayList playList)
        {
            _owner = owner;
            _playList = playList;

            // The returned texture may not be loaded yet, and ImageUpdated replaces it later;
            // playList must not be null, since it is dereferenced here.
            ThumbnailImage.Value = Singleton<RemoteImageCache>.Instance.RegisterClient(_playList.ThumbnailUri, this);
            Title.StringValue = _playList.Title;
            FormatCount(_playList);
        }

        /// <summary>
        /// The AllPlayList item always sorts first; other playlists are ordered by Title.
        /// </summary>
        internal int CompareTo(VideoPlayListItem other)
        {
            if (this._playList == VideoCommentsController.AllPlayList)
            {
                // Two all-playlists entries compare as equal.
                return other._playList == VideoCommentsController.AllPlayList ? 0 : -1;
            }

            if (other._playList == VideoCommentsController.AllPlayList)
            {
                return 1;
            }

            // Uses string.CompareTo, which compares by culture; a null Title on this side throws.
            return this._playList.Title.CompareTo(other._playList.Title);
        }

        public void Dispose()
        {
            Singleton<RemoteImageCache>.Instance.RemoveClient(this);
        }

        void ICacheClient.ImageUpdated()
        {
            // Calling RegisterClient again is how the loaded texture is read after the cache
            // signals it.
            ThumbnailImage.Value = Singleton<RemoteImageCache>.Instance.RegisterClient(_playList.ThumbnailUri, this);
        }

        /// <summary>
        /// Picks the plural form from the last digit. For example 1 gives OneFilm, 21 gives
        /// Variant1, 3 and 23 give Variant2, and 13 and 5 give Variant1. The AllPlayList item gets
        /// no prefix.
        /// </summary>
        private void FormatCount(VideoCommentsController.PlayList playList)
        {
            int count = playList.MoviesCount;
            int c = count % 10;
            // For a named playlist with 5 movies, the text reads as the :VideoPlaylist entry, " -
            // ", 5 and the Variant1 caption.
            string prefix = playList == VideoCommentsController.AllPlayList ? string.Empty : AppDictionary.Instance[":VideoPlaylist"] + " - ";
            string countCaption = string.Empty;
            // A negative count not divisible by 10 gives a negative remainder, which matches no
            // case and leaves the caption empty.
            switch (c)
            {
                case 1:
                    countCaption = count == 1 ? AppDictionary.Instance[":VideoPlaylistOneFilm"] : AppDictionary.Instance[":VideoPlaylistFilmsVariant1"];
                    break;
                case 2:
                case 3:
                case 4:
                    // Only counts 12, 13 and 14 take the true branch, since the other numbers from
                    // 11 to 19 end in different digits.
                    if ((10 < count) && (count < 20))
                    {
                        countCaption = AppDictionary.Instance[":VideoPlaylistFilmsVariant1"];
                    }
                    else
                    {
                        countCaption = AppDictionary.Instance[":VideoPlaylistFilmsVariant2"];
                    }
                    break;
                case 0:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    countCaption = AppDictionary.Instance[":VideoPlaylistFilmsVariant1"];
                    break;
            }

            // For the all-playlists entry with 3 movies, this gives "3" followed by the Variant2
            // caption.
            MovieCount.StringValue = string.Format("{0}{1} {2}", prefix, count, countCaption);
        }

        public void PlaylistClick()
        {
            // A null owner passed to the constructor makes this call throw.
            _owner.OnClick(_playList);
        }
    }
}

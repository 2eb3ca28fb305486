/*
 * Keeps videos from the user's YouTube playlists for a comment view. Each refresh runs on view
 * add, on a timer tick or on a playlist-id change: it fetches playlist details, reconciles the
 * playlist dictionary, then diffs each playlist's items against fresh results. _playLists maps
 * each playlist to its items, and AllPlayList holds the union of them all. Dictionary and
 * visible-list changes happen under _videoSynchronization, because network awaits run outside the
 * lock and UI updates are posted through UiTask.BeginInvoke. VideoCommentItems mirrors only
 * _currentPlayList, and the filter controller reads GetPlayList and reports the pick through
 * OnEndChangePlayList.
 */
using EvroMex;
using ElteVex;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Welralin.FenveTec.DataObject;
using Welralin.FenveTec.Panels;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Youtube;

namespace Welralin.FenveTec.Controllers
{
    public class VideoCommentsController : IconHeaderController
    {

        /// <summary>
        /// Equality and hashing use only Id, so two instances with the same Id are the same
        /// dictionary key; Id must be set before an instance is used as a key, since a null Id
        /// throws in GetHashCode.
        /// </summary>
        public class PlayList
        {
            public Uri ThumbnailUri;
            public int MoviesCount;
            public string Id;
            public string Title;
            public override int GetHashCode() { return Id.GetHashCode(); }
            public override bool Equals(object obj) { return obj is PlayList && Id.Equals(((PlayList)obj).Id); }
            public int CompareTo(PlayList other) { return string.Compare(Id, other.Id, StringComparison.Ordinal); }
        }

        /// <summary>
        /// Pseudo-playlist whose list collects the items of every real playlist; the reconciliation
        /// in GetPlayLists never removes it.
        /// </summary>
        public static readonly PlayList AllPlayList = new PlayList() { Id = "0000000AllBosMovies", Title = AppDictionary.Instance[":AllFilms"]};

        TallelioClient _tallelioClient = null;

        NomTimer _videoGetTimer = new NomTimer(5 * 60 * 1000);
        /// <summary>
        /// Static, so a playlist chosen through one controller instance stays selected for later
        /// instances.
        /// </summary>
        static PlayList _currentPlayList = null;

        /// <summary>
        /// Guards _playLists, _currentPlayList and VideoCommentItems against the background refresh
        /// and the UI-thread callbacks.
        /// </summary>
        readonly object _videoSynchronization = new object();

        readonly string _apiKey = "YOUR_YOUTUBE_API_KEY";

        Dictionary<PlayList, List<VideoCommentItem>> _playLists = new Dictionary<PlayList, List<VideoCommentItem>>();
        
        public readonly bool ShowHeaders = true;        
        public readonly ItemsList<VideoCommentItem> VideoCommentItems = new ItemsList<VideoCommentItem>();
        /// <summary>
        /// Starts true and is set false once the first refresh attempt ends, whether it succeeded
        /// or failed.
        /// </summary>
        public readonly SharedValue<bool> WaitingForItems = new SharedValue<bool>(true);
        public readonly SharedString PlayListTitle = new SharedString();

        public VideoCommentsController(bool showHeaders)
        {
            Title = AppDictionary.Instance[":VideoCommentsTitle"];
            Icon = "Bos/Ui/Icon.VideoComments";
            Subtitle = PlayListTitle;
            ShowHeaders = showHeaders;
            _tallelioClient = Services.Get<TallelioClient>();
            // AllPlayList is static but _playLists is per instance, so each instance gives it a
            // fresh empty list.
            _playLists[AllPlayList] = new List<VideoCommentItem>();
            // Only when no earlier instance chose a playlist does the view start on AllPlayList.
            if (_currentPlayList == null)
            {
                _currentPlayList = AllPlayList;
            }
            PlayListTitle.StringValue = _currentPlayList.Title;
        }

        /// <summary>
        /// Handlers hooked here must be unhooked in OnViewRemoved, which also stops the timer; the
        /// first refresh starts at once without being awaited.
        /// </summary>
        public void OnViewAdded()
        {
            _videoGetTimer.Callback += OnVideoGetTimer;
            // The playlist ids arrive at login, after a tab kept from the last run is added.
            _tallelioClient.YoutubePlayListIdsChangedHandler += OnVideoGetTimer;
            _ = RefreshList();
        }

        public void OnViewRemoved()
        {
            _videoGetTimer.Callback -= OnVideoGetTimer;
            _tallelioClient.YoutubePlayListIdsChangedHandler -= OnVideoGetTimer;
            _videoGetTimer.Stop();
        }

        void OnVideoGetTimer(object sender, EventArgs e) => _ = RefreshList();

        async Task RefreshList()
        {
            try
            {
                await GetPlayLists();
            }
            catch (Exception)
            {
                // A failed pass restarts the timer so a later tick retries; changes made before
                // the failure stay in place.
                _videoGetTimer.Start();
            }
            finally
            {
                WaitingForItems.Value = false;
            }
        }

        async Task GetPlayLists()
        {
            List<string> newPlayListsIds = _tallelioClient.YoutubePlayListIds;
            List<PlayList> plList = null;

            List<PlayList> playListsToRemoveToRemove = new List<PlayList>();
            List<PlayListDetails> youtubePlayListsDetails = new List<PlayListDetails>();

            // Details are fetched one id at a time outside the lock, since C# forbids await inside
            // a lock block; ids whose details come back null are dropped and so count as removed
            // below.
            for (int i = 0; i < newPlayListsIds.Count; ++i)
            {
                PlayListDetails plDetails = await PlayListDetails.GetDetails(newPlayListsIds[i], _apiKey);
                if (plDetails != null)
                {
                    youtubePlayListsDetails.Add(plDetails);
                }
            }

            lock (_videoSynchronization)
            {
                // Removals are gathered first because changing a Dictionary while enumerating it
                // throws; AllPlayList never has matching details, so it is excluded explicitly.
                foreach (KeyValuePair<PlayList, List<VideoCommentItem>> kv in _playLists)
                {
                    if (youtubePlayListsDetails.FindIndex((item) => item.items[0].id == kv.Key.Id) == -1)
                    {
                        if (kv.Key.Id != AllPlayList.Id)
                        {
                            playListsToRemoveToRemove.Add(kv.Key);
                        }
                    }
                }

                playListsToRemoveToRemove.ForEach((item) =>
                {
                    var currentItems = _playLists[item];
                    _playLists.Remove(item);
                    // When the shown playlist disappears, the view is emptied and _currentPlayList
                    // is nulled; GetPlayListsItems then falls back to AllPlayList.
                    if(_currentPlayList != null && _currentPlayList.Id == item.Id)
                    {
                        VideoCommentItems.Clear();
                        _currentPlayList = null;
                    }
                    // The same item instances also sit in the All list, so they are taken out
                    // there and from the view before being disposed.
                    currentItems.ForEach((itr) =>
                    {
                        _playLists[AllPlayList].Remove(itr);
                        VideoCommentItems.Remove(itr);
                        itr.Dispose();
                    });
                    currentItems.Clear();
                });

                youtubePlayListsDetails.ForEach((ypld) =>
                {
                    // The flag is true when an entry with this id already exists; only unknown ids
                    // get a new, empty entry, so an id seen on an earlier pass keeps its list.
                    bool newPlayList = false;
                    foreach (KeyValuePair<PlayList, List<VideoCommentItem>> kv in _playLists)
                    {
                        if (kv.Key.Id == ypld.items[0].id)
                        {
                            newPlayList = true;
                            break;
                        }
                    }
                    if (!newPlayList)
                    {
                        PlayList addedPlayList = new PlayList() { Id = ypld.items[0].id, Title = ypld.items[0].snippet.title };
                        _playLists[addedPlayList] = new List<VideoCommentItem>();
                    }
                });
                // The keys are copied under the lock so the item fetch can iterate them without
                // holding it.
                plList = new List<PlayList>(_playLists.Keys);
                plList.Remove(AllPlayList);
            }
            await GetPlayListsItems(plList);
        }


        async Task GetPlayListsItems(List<PlayList> currentPlayLists)
        {
            List<VideoCommentItem> allItemsToAdd = new List<VideoCommentItem>();
            List<VideoCommentItem> allItemsToRemove = new List<VideoCommentItem>();

            for (int i = 0; i < currentPlayLists.Count; ++i )
            {
                PlayList currentPlayList = currentPlayLists[i];
                // Each playlist's items are fetched in turn, passing midnight ten days before
                // today.
                List<Item> receivedPlayListItems = await PlayListItems.CollectAllItem(currentPlayList.Id, _apiKey, DateTime.Today.AddDays(-10.0));
                List<VideoCommentItem> videoCommentItemsToAdd = new List<VideoCommentItem>();
                List<VideoCommentItem> videoCommentItemsToRemove = new List<VideoCommentItem>();

                lock (_videoSynchronization)
                {
                    // Diff by id: received items with no match become new VideoCommentItem
                    // instances, and held items with no received match are dropped. For example,
                    // held {A,B} and received {B,C} adds C, removes A and keeps B as is.
                    List<VideoCommentItem> currentCommentItems = _playLists[currentPlayList];
                    receivedPlayListItems.ForEach((rpli) =>
                    {
                        if (currentCommentItems.Find((cci) => cci.HasTheSameId(rpli)) == null)
                        {
                            videoCommentItemsToAdd.Add(new VideoCommentItem(rpli));
                        }
                    });
                    currentCommentItems.ForEach((cci) =>
                        {
                            if(receivedPlayListItems.Find((rpli) => cci.HasTheSameId(rpli)) == null)
                            {
                                videoCommentItemsToRemove.Add(cci);
                            }
                        }
                    );
                    currentCommentItems.AddRange(videoCommentItemsToAdd);
                    allItemsToAdd.AddRange(videoCommentItemsToAdd);
                    // Sorted in descending CompareTo order; the removals that follow keep that
                    // order.
                    currentCommentItems.Sort((left, right) => right.CompareTo(left));
                    foreach (VideoCommentItem vci in videoCommentItemsToRemove)
                    {
                        currentCommentItems.Remove(vci);
                    }
                    allItemsToRemove.AddRange(videoCommentItemsToRemove);
                }
                // currentPlayList is declared inside the loop, so each posted callback sees its
                // own playlist. The view changes only if that playlist is still the shown one when
                // the callback runs, and adds skip items already present by reference.
                UiTask.BeginInvoke(() =>
                {
                    lock (_videoSynchronization)
                    {
                        if (_currentPlayList != null && _currentPlayList.Id == currentPlayList.Id)
                        {
                            foreach (VideoCommentItem cci in videoCommentItemsToAdd)
                            {
                                if (VideoCommentItems.Find((currentItem) => currentItem == cci) == null)
                                {
                                    VideoCommentItems.Add(cci);
                                }
                            }
                            foreach (VideoCommentItem cci in videoCommentItemsToRemove)
                            {
                                VideoCommentItems.Remove(cci);
                            }
                            SortVideoCommentItems();
                        }
                    }
                });
            }

            lock(_videoSynchronization)
            {
                // The All list receives the same instances as the per-playlist lists, so each item
                // lives in two lists and is disposed only once.
                List<VideoCommentItem> currentCommentItems = _playLists[AllPlayList];
                currentCommentItems.AddRange(allItemsToAdd);
                currentCommentItems.Sort((left, right) => right.CompareTo(left));
                foreach (VideoCommentItem vci in allItemsToRemove)
                {
                    currentCommentItems.Remove(vci);
                }
            }

            UiTask.BeginInvoke(() =>
            {
                lock (_videoSynchronization)
                {
                    // Null means the shown playlist was removed; the view switches to AllPlayList
                    // and copies its list, which was sorted just above, so no extra sort is
                    // needed.
                    if (_currentPlayList == null)
                    {
                        _currentPlayList = AllPlayList;
                        PlayListTitle.StringValue = _currentPlayList.Title;
                        _playLists[AllPlayList].ForEach((aci) =>
                        {
                            VideoCommentItems.Add(aci);
                        });
                    }
                    else if (_currentPlayList == AllPlayList)
                    {
                        foreach (VideoCommentItem itrToAdd in allItemsToAdd)
                        {
                            if (VideoCommentItems.Find((currentItem) => currentItem == itrToAdd) == null)
                            {
                                VideoCommentItems.Add(itrToAdd);
                            }
                        }
                        foreach (VideoCommentItem itrToRemove in allItemsToRemove)
                        {
                            VideoCommentItems.Remove(itrToRemove);
                        }
                        SortVideoCommentItems();
                    }
                }
                // Removed items are disposed on the UI thread, after this callback has taken them
                // out of the view.
                foreach(VideoCommentItem itr in allItemsToRemove)
                {
                    itr.Dispose();
                }
            });
            // The timer restarts after a completed pass; a failing pass restarts it in RefreshList.
            _videoGetTimer.Start();
        }

        public void OnStartChangePlayList()
        {
            VideoCommentsContent.OnStartChangePlayList();
        }

        /// <summary>
        /// Returns only playlists that hold items, AllPlayList included when it is non-empty. It
        /// writes the first item's thumbnail and the item count onto the shared key objects, which
        /// leaves dictionary lookups intact because hashing uses Id alone.
        /// </summary>
        public List<PlayList> GetPlayList()
        {
            List<PlayList> playListes = new List<PlayList>();
            lock (_videoSynchronization)
            {
                foreach(KeyValuePair<PlayList, List<VideoCommentItem>> kv in _playLists)
                {
                    if(kv.Value.Count >0)
                    {
                        kv.Key.ThumbnailUri = kv.Value[0].ThumbnailUri;
                        kv.Key.MoviesCount = kv.Value.Count;
                        playListes.Add(kv.Key);
                    }
                }
            }
            return playListes;
        }

        public void OnEndChangePlayList(PlayList playList)
        {
            lock (_videoSynchronization)
            {
                // Choosing the playlist already shown does nothing, and an unknown playlist is
                // ignored; any PlayList instance with a matching Id finds the entry, because keys
                // compare by Id.
                if (_currentPlayList != null && _currentPlayList.Id == playList.Id)
                {
                    return;
                }
                List<VideoCommentItem> plViews;
                if (_playLists.TryGetValue(playList, out plViews))
                {
                    _currentPlayList = playList;
                    PlayListTitle.StringValue = _currentPlayList.Title;
                    VideoCommentItems.Clear();
                    plViews.ForEach((vci)=>
                    {
                        VideoCommentItems.Add(vci);
                    });
                    SortVideoCommentItems();
                }
            }
        }

        /// <summary>
        /// Descending order by VideoCommentItem.CompareTo, matching the order kept in _playLists.
        /// </summary>
        void SortVideoCommentItems()
        {
            VideoCommentItems.Sort(
                (left, right) => right.CompareTo(left)
                );
        }
    }
}

/*
 * Shows the playlists of the active VideoCommentsController as a pick list and sends the choice
 * back to it. The list is read once in the constructor through GetPlayList. It is wrapped into
 * VideoPlayListItem objects each time the view is added and disposed when the view is removed. A
 * click forwards the playlist to OnEndChangePlayList and navigates with null.
 */
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi;
using Welralin.FenveTec.Panels;
using Welralin.CommonUi.Controllers;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using System.Collections.Generic;
using Welralin.FenveTec.Controllers;
using static Welralin.FenveTec.Controllers.VideoCommentsController;
using static Welralin.FenveTec.DataObject.VideoPlayListItem;

namespace Welralin.FenveTec.Controllers
{
    public class VideoCommentsFilterController : DispositionNavigationController, VideoPlayListItemOwner
    {
        List<PlayList> _playList = null;
        public readonly ItemsList<VideoPlayListItem> VideoPlayListItems = new ItemsList<VideoPlayListItem>();

        public VideoCommentsFilterController()
        {
            Title = AppDictionary.Instance[":VideoCommentsFilterControllerTitle"];
            Icon = "Bos/Ui/Icon.VideoFilter";
            // Only playlists holding items appear, since GetPlayList filters out empty ones; later
            // changes to the playlists are not picked up by this instance.
            _playList = SinglePanelContent<VideoCommentsController, VideoCommentsContent>.Current.Controller.GetPlayList();
        }

        public void OnViewAdded()
        {
            _playList.ForEach((item) =>
            {
                VideoPlayListItems.Add(new VideoPlayListItem(this, item));
            });

            // Ascending order, unlike the descending order of the video list.
            VideoPlayListItems.Sort(
                (left, right) => left.CompareTo(right)
                );
        }

        public void OnViewRemoved()
        {
            VideoPlayListItems.ForEach((item) =>
            {
                item.Dispose();
            });
            // Clearing after disposal lets a later OnViewAdded rebuild the list without
            // duplicates.
            VideoPlayListItems.Clear();
        }

        void VideoPlayListItemOwner.OnClick(PlayList playlist)
        {
            SinglePanelContent<VideoCommentsController, VideoCommentsContent>.Current.Controller.OnEndChangePlayList(playlist);
            NavigateTo(null);
        }
    }
}

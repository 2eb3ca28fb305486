using Welralin.FenveTec.DataObject;
using Welralin.FenveTec.Panels;
using Welralin.CommonUi.Controllers;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// Market and session comments panel. The content owns the list and feeds it; this controller
    /// shows it, counts the unread comments and offers the older session comments.
    /// </summary>
    public class StraightFromMarketController : IconHeaderController
    {
        public bool ShowHeaders { get; }
        public ItemsList<StraightFromMarketItem> Comments { get; }
        public readonly SharedValue<bool> ShowSessionButton = new SharedValue<bool>(false);
        public readonly SharedString UnreadMessageCount = new SharedString();
        public readonly SharedValue<bool> HasUnreadMessages = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowNoUnreadLabel = new SharedValue<bool>(false);

        private readonly StraightFromMarketContent _content;
        private UiListBox _list;
        private int _unreadMessages;

        /// <summary>
        /// The comments list is owned by the content; this controller only reads and shows it.
        /// </summary>
        public StraightFromMarketController(StraightFromMarketContent content, bool showHeaders, ItemsList<StraightFromMarketItem> comments)
        {
            Title = AppDictionary.Instance[":StraightFromMarketContentTitle"];
            _content = content;
            ShowHeaders = showHeaders;
            Comments = comments;
            RegisterElementsInParent = false;
        }

        public void OnListAdded(UiListBox sender)
        {
            _list = sender;
        }

        public void OnGetMoreSessionComments() => _content.OnGetMoreSessionComments();

        public void OnShowItem(StraightFromMarketItem item)
        {
            if (_list != null && item != null)
                _list.Show(item);
        }

        internal void LockVisibleItem(StraightFromMarketItem item)
        {
            if (_list != null)
                _list.LockVisible(item, 0.5f);
        }

        internal void UpdateUnreadMessageCount(int count)
        {
            _unreadMessages = count;
            UnreadMessageCount.StringValue = count > 0 ? count.ToString() : string.Empty;
            HasUnreadMessages.Value = count > 0;
            UpdateNoUnreadLabelVisibility();
        }

        /// <summary>
        /// The "no unread comments" label shows when comments are listed and all of them are read.
        /// </summary>
        internal void UpdateNoUnreadLabelVisibility()
        {
            ShowNoUnreadLabel.Value = _unreadMessages == 0 && Comments.Find(c => !c.IsArchive) != null;
        }
    }
}

/*
 * Keeps a panel's list of market and session comment items in step with a comment subscription.
 * The subscription callbacks only queue incoming comments into two pending lists under a shared
 * lock, sorted newest first. A timer drains at most four comments from each list per tick, adding,
 * updating or deleting items, then re-sorts the list and puts an archive item at its end. Clicking
 * that archive item or the session toolbar button steps a date back one day at a time until a day
 * with archived comments is requested or no earlier day is listed. Connection, visibility and
 * login-popup events start, stop and reset the subscription and this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using EvroMex;
using EvroMex.MessagesReceived;

using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.DataObject;
using Welralin.FenveTec.Settings;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;

using ElteVex;
using ElteVex.EnumTools;
using ElteVex.EventArguments;
using ElteVex.Provider;

using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec.Panels
{
	/// <summary>
	/// Receives comments of both kinds and is the owner that items report expand, collapse, read
	/// and show events to.
	/// </summary>
	public class StraightFromMarketContent : SinglePanelContent<StraightFromMarketController, StraightFromMarketContent>,
		ICommentsReceiver<MarketComment>, ICommentsReceiver<SessionComment>, StraightFromMarketItem.Owner
	{
		private readonly ProviderBase _rsqlClient;
		private readonly TallelioClient _tallelioClient;
		private readonly NomServiceProvider _nomServicesProvider;

		/// <summary>
		/// Guards both pending lists, Comments, the available-date lists and the archive item; the
		/// receiver callbacks and the timer tick take it before touching them.
		/// </summary>
		private readonly object _straightFromMarketSynchronizatoin = new object();
		/// <summary>
		/// Drives batched processing of queued comments through _prepareItemTimer_Callback.
		/// </summary>
		private readonly NomTimer _prepareItemsTimer = new NomTimer(1000);
		private readonly List<MarketComment> _marketCommentsToProcess = new List<MarketComment>();
		private readonly List<SessionComment> _sessionCommentsToProcess = new List<SessionComment>();
		/// <summary>
		/// Items shown by the panel and shared with the controller; the archive item, when present,
		/// is kept as the last entry so RemoveArchiveItem can drop it by position.
		/// </summary>
		private readonly ItemsList<StraightFromMarketItem> Comments = new ItemsList<StraightFromMarketItem>();

		/// <summary>
		/// Unread non-archive items; OnReadItem recounts it in full, while AddComment only
		/// increments it.
		/// </summary>
		private int _unreadMessages = 0;
		/// <summary>
		/// Oldest day requested for session comments; it moves back one day at a time and is reset
		/// to today on the login popup.
		/// </summary>
		private DateTime _sessionCommentsDate = DateTime.Today;
		/// <summary>
		/// Oldest day requested for the archive; it is stepped back by OnGetMoreComments and reset
		/// like the session date.
		/// </summary>
		private DateTime _archiveDate = DateTime.Today;
		private List<DateTime> _availableMarketDates;
		private List<DateTime> _availableSessionDates;
		private ArchiveItem _archiveItem;
		/// <summary>
		/// Cleared once neither date list reaches back to the archive date, so the archive item is
		/// no longer re-added.
		/// </summary>
		private bool _canAddArchiveItem = true;

		protected override string SmallPanelPath
		{
			get { return "[BRAND]/Views/StraightFromMarket"; }
		}

		protected override string NarrowPanelPath
		{
			get { return "[BRAND]/Views/StraightFromMarketNarrow"; }
		}

		protected override string BigPanelPath
		{
			get { return "[BRAND]/Views/StraightFromMarket"; }
		}

		protected override PanelType PanelType
		{
			get { return PanelType.StraightFromMarket; }
		}

		public StraightFromMarketContent()
		{
			Title = AppDictionary.Instance[":StraightFromMarketContentTitle"];
			Subtitle = AppDictionary.Instance[":StraightFromMarketContentSubTitle"];
			
			VisibleChanged += StraightFromMarketVisibleChanged;

			_rsqlClient = ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.Rsql);
			_tallelioClient = Services.Get<TallelioClient>();
			_nomServicesProvider = Services.Get<NomServiceProvider>();

			_prepareItemsTimer.Callback += _prepareItemTimer_Callback;
			_prepareItemsTimer.AutoRise = true;
			// Started in the constructor, so queued comments are drained whether or not the panel
			// is visible.
			_prepareItemsTimer.Start();

			_rsqlClient.StatusEventHandler += RsqlClientStatusEventHandler;
			_tallelioClient.StatusChangedHandler += TallelioClientStatusChangedHandler;
			_nomServicesProvider.ShowLoginPopupHandler += OnShowLoginPopupHandler;
			// With this removed here and added back in Trashed, a live panel does the full reset
			// on the login popup, while a trashed one only resets the dates and the archive flag.
			_nomServicesProvider.ShowLoginPopupHandler -= OnShowLoginPopupHandlerClearFilter;

			CommonSettings.Instance.ThemeChanged += StraightFromMarketContent_ThemeChanged;
		}

		public override void Trashed()
		{
			base.Trashed();

			CommonSettings.Instance.ThemeChanged -= StraightFromMarketContent_ThemeChanged;

			_prepareItemsTimer.Dispose();

			// Ends the comment subscription that SubscribeWhenVisibleDisconect started.
			_tallelioClient.StopSubscribeComments();

			_rsqlClient.StatusEventHandler -= RsqlClientStatusEventHandler;
			_tallelioClient.StatusChangedHandler -= TallelioClientStatusChangedHandler;
			_nomServicesProvider.ShowLoginPopupHandler -= OnShowLoginPopupHandler;
			_nomServicesProvider.ShowLoginPopupHandler += OnShowLoginPopupHandlerClearFilter;

			// The archive item is removed before clearing so its click handler is detached.
			lock (_straightFromMarketSynchronizatoin)
			{
				RemoveArchiveItem();
				Comments.Clear();
			}
		}

		public void OnGetMoreSessionComments()
		{
			try
			{
				// Steps back one day, then keeps stepping until GetMoreSessionComments returns
				// true. With an available list holding only the day three days ago, it tries
				// yesterday and two days ago, then requests three days ago; with no list it stops
				// at once.
				_sessionCommentsDate = _sessionCommentsDate.AddDays(-1);
				while (!GetMoreSessionComments(_sessionCommentsDate))
				{
					_sessionCommentsDate = _sessionCommentsDate.AddDays(-1);
				}
			}
			catch (Exception)
			{
			}
		}

		public override int FillToolbar()
		{
			ToolbarSection section1 = ToolbarController.Current.Toolbar.AddSection(AppDictionary.Instance[":StraightFromMarketToolbarNavigation"]);
			// The list button shows the first item, read under the lock so the timer cannot change
			// the list mid-read.
			section1.AddItem(AppDictionary.Instance[":StraightFromMarketToolbarList"], "[BRAND]/Ui/Toolbar/ListsBeginning", true, () =>
			{
				StraightFromMarketItem firstItem = null;

				lock (_straightFromMarketSynchronizatoin)
				{
					if (Comments.Count > 0)
					{
						firstItem = Comments[0];
					}
				}

				if (Controller != null && firstItem != null)
				{
					Controller.OnShowItem(firstItem);
				}
			});

			// The session button is added only when the controller reports that older session
			// comments are available when the toolbar is built.
			if (Controller != null && Controller.ShowSessionButton.Value)
			{
				section1.AddItem(AppDictionary.Instance[":StraightFromMarketAfterSessionComment"], "[BRAND]/Ui/Toolbar/CommentAfterSession", true, () =>
				{
					if (Controller != null)
					{
						Controller.OnGetMoreSessionComments();
					}
				});
			}

			return base.FillToolbar();
		}

		public void OnGetMoreComments()
		{
			try
			{
				// Same stepping as OnGetMoreSessionComments, but it stops on a day listed for
				// either kind, or once the date is before the start of both lists, where the
				// archive item is removed for good.
				_archiveDate = _archiveDate.AddDays(-1);
				while (!GetMoreComments(_archiveDate))
				{
					_archiveDate = _archiveDate.AddDays(-1);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The initial batch is only queued here together with the market dates; the timer builds
		/// the items later.
		/// </summary>
		void ICommentsReceiver<MarketComment>.OnSubscribe(List<MarketComment> comments, List<DateTime> availableDates)
		{
			lock (_straightFromMarketSynchronizatoin)
			{
				_availableMarketDates = availableDates;
				_marketCommentsToProcess.AddRange(comments);
				SortMarketCommentsToProcess();
			}
		}

		void ICommentsReceiver<MarketComment>.OnArchiveComment(List<MarketComment> comments)
		{
			lock (_straightFromMarketSynchronizatoin)
			{
				_marketCommentsToProcess.AddRange(comments);
				SortMarketCommentsToProcess();
			}
		}

		void ICommentsReceiver<MarketComment>.OnComment(MarketComment comment)
		{
			lock (_straightFromMarketSynchronizatoin)
			{
				_marketCommentsToProcess.Add(comment);
				SortMarketCommentsToProcess();
			}
		}

		void ICommentsReceiver<MarketComment>.OnAvaliableDatesChange(List<DateTime> availableDates)
		{
			lock (_straightFromMarketSynchronizatoin)
			{
				_availableMarketDates = availableDates;
			}
		}

		void ICommentsReceiver<SessionComment>.OnSubscribe(List<SessionComment> comments, List<DateTime> availableDates)
		{
			lock (_straightFromMarketSynchronizatoin)
			{
				_availableSessionDates = availableDates;
				_sessionCommentsToProcess.AddRange(comments);
				SortSessionCommentsToProcess();
			}
		}

		void ICommentsReceiver<SessionComment>.OnArchiveComment(List<SessionComment> comments)
		{
			lock (_straightFromMarketSynchronizatoin)
			{
				_sessionCommentsToProcess.AddRange(comments);
				SortSessionCommentsToProcess();
			}
		}

		void ICommentsReceiver<SessionComment>.OnComment(SessionComment comment)
		{
			lock (_straightFromMarketSynchronizatoin)
			{
				_sessionCommentsToProcess.Add(comment);
				SortSessionCommentsToProcess();
			}
		}

		/// <summary>
		/// Stores the new session dates, then refreshes the session button after the lock is
		/// released.
		/// </summary>
		void ICommentsReceiver<SessionComment>.OnAvaliableDatesChange(List<DateTime> availableDates)
		{
			lock (_straightFromMarketSynchronizatoin)
			{
				_availableSessionDates = availableDates;
			}
			UpdateShowSessionButton();
		}

		void StraightFromMarketItem.Owner.OnExpandedItem(StraightFromMarketItem item)
		{
			// Keeps at most one non-archive item expanded by collapsing all the others, pins an
			// expanded item in the controller, then redraws the borders.
			Comments.ForEach(comment =>
			{
				if (!comment.IsArchive && item != comment)
					comment.IsExpanded.Value = false;
			});
			if (item.IsExpanded.Value && Controller != null)
			{
				Controller.LockVisibleItem(item);
			}
			UpdateItemBorders();
		}

		void StraightFromMarketItem.Owner.OnCollapsedItem(StraightFromMarketItem item)
		{
			UpdateItemBorders();
		}

		void StraightFromMarketItem.Owner.OnReadItem(StraightFromMarketItem item)
		{
			// Recounts unread items from scratch rather than decrementing, so the total follows
			// the items' IsRead values; it also collapses every other item.
			_unreadMessages = 0;
			Comments.ForEach(comment =>
			{
				if (!comment.IsArchive)
				{
					if (item != comment)
						comment.IsExpanded.Value = false;
					if (!comment.IsRead.Value)
						_unreadMessages++;
				}
			});

			if (Controller != null)
			{
				Controller.UpdateUnreadMessageCount(_unreadMessages);
			}
		}

		void StraightFromMarketItem.Owner.Show(StraightFromMarketItem item)
		{
			if (Controller != null)
			{
				Controller.OnShowItem(item);
			}			
		}

		protected override StraightFromMarketController CreateController(string panelId)
		{
			// The controller is given the same Comments list that this class fills.
			return new StraightFromMarketController(this, CanShowHeaders(panelId), Comments);
		}
		
		private void StraightFromMarketContent_ThemeChanged()
		{
			Comments.ForEach(message =>
			{
				message.UpdateTextColor();
				message.UpdateTheme();
			});
		}

		private void _prepareItemTimer_Callback(object sender, EventArgs e)
		{
			ProcessComments();
		}

		/// <summary>
		/// A login on either provider triggers a subscribe attempt, which goes ahead only if the
		/// panel is visible and the client can take requests.
		/// </summary>
		private void RsqlClientStatusEventHandler(Object sender, ProviderStatusEventArgs args)
		{
			if (args.Status == ElteVex.Enums.MainServerStatus.Logged)
			{
				SubscribeWhenVisibleDisconect();
			}
		}

		private void TallelioClientStatusChangedHandler(Object sender, TallelioClientStatusEventArgs args)
		{
			if (args.NorsavanClientStatus == TallelioClientStatus.Login)
			{
				SubscribeWhenVisibleDisconect();
			}
		}

		private void StraightFromMarketVisibleChanged(object sender, EventArgs e)
		{
			if (_tallelioClient != null)
			{
				// A visibility change subscribes only when no comment subscription is active.
				if (!_tallelioClient.IsSubscribeComments())
				{
					SubscribeWhenVisibleDisconect();
				}
			}
		}

		private void SubscribeWhenVisibleDisconect()
		{
			if (Visible && _tallelioClient != null && _tallelioClient.CanProcessRequest)
			{
				_tallelioClient.SubscribeComments(this, this);
			}
		}

		/// <summary>
		/// Orders newest first by PublishDate, falling back to AnswerId.SendingTime when publish
		/// dates tie, so the four comments taken from the front each tick are the most recent.
		/// </summary>
		private void SortCommentToProcess<Comment>(List<Comment> list) where Comment : NorsavanComment
		{
			list.Sort((left, right) =>
			{
				Int32 dateSort = right.PublishDate.CompareTo(left.PublishDate);
				if (dateSort == 0)
				{
					dateSort = right.AnswerId.SendingTime.CompareTo(left.AnswerId.SendingTime);
				}
				return dateSort;
			});
		}

		private void SortMarketCommentsToProcess()
		{
			SortCommentToProcess(_marketCommentsToProcess);
		}

		private void SortSessionCommentsToProcess()
		{
			SortCommentToProcess(_sessionCommentsToProcess);
		}

		private void OnShowLoginPopupHandler(object sender, EventArgs e)
		{
			_tallelioClient.StopSubscribeComments();
			// The subscription is stopped synchronously; the reset of items and dates then runs on
			// a separate task that takes the shared lock.
			Task.Factory.StartNew(() =>
			{
				lock (_straightFromMarketSynchronizatoin)
				{
					RemoveArchiveItem();
					Comments.Clear();

					// The date lists stay null until a subscription delivers them.
					if (_availableMarketDates != null)
					{
						_availableMarketDates.Clear();
					}
					if (_availableSessionDates != null)
					{
						_availableSessionDates.Clear();
					}
					_unreadMessages = 0;
					_sessionCommentsDate = DateTime.Today;
					_archiveDate = DateTime.Today;
					// Re-enables the archive item so it can appear again after a new subscription.
					_canAddArchiveItem = true;
				}

				if (Controller != null)
				{
					Controller.UpdateUnreadMessageCount(0);
					Controller.UpdateNoUnreadLabelVisibility();
					UpdateShowSessionButton();
				}
			});
		}

		private void OnShowLoginPopupHandlerClearFilter(object sender, EventArgs e)
		{
			_sessionCommentsDate = DateTime.Today;
			_archiveDate = DateTime.Today;
			_canAddArchiveItem = true;
		}

		private void PermanentlyRemoveArchiveItem()
		{
			// The flag is cleared first so AddGetArchiveItem cannot re-add the item until a
			// login-popup reset.
			_canAddArchiveItem = false;
			RemoveArchiveItem();
		}

		/// <summary>
		/// Returns whether an archive item existed, which ProcessComments uses to put it back after
		/// the new items; the list entry is removed only when the last item is an archive item.
		/// </summary>
		private bool RemoveArchiveItem()
		{
			if (_archiveItem == null)
			{
				return false;
			}

			int count = Comments.Count;
			if (count > 0 && Comments[count - 1].IsArchive)
			{
				Comments.RemoveAt(count - 1);
			}
			_archiveItem.ArchiveClick -= _archiveItem_ArchiveClick;
			_archiveItem = null;
			return true;
		}

		private void _archiveItem_ArchiveClick(object sender, EventArgs e)
		{
			OnGetMoreComments();
		}

		private int ProcessComments<Comment, CommentItem>(List<Comment> comments, Func<Comment, CommentItem> creator)
			where Comment : NorsavanComment
			where CommentItem : StraightFromMarketItem
		{
			// Applies up to the first four queued comments and drops them from the front. It
			// returns the count before removal, so a non-zero result means work was done: with 6
			// queued, 4 are applied, 2 stay, and 6 is returned.
			int commentsLeft = comments.Count;
			if (commentsLeft > 0)
			{
				int commentsToProcess = Math.Min(4, commentsLeft);
				foreach (var message in comments.Take(commentsToProcess))
				{
					ProcessComment(message, creator);
				}
				comments.RemoveRange(0, commentsToProcess);
				return commentsLeft;
			}
			return 0;
		}

		private void ProcessComment<Comment, CommentItem>(Comment norsavanComment, Func<Comment, CommentItem> creator)
			where Comment : NorsavanComment
			where CommentItem : StraightFromMarketItem
		{
			// Delete removes the first item with the id. Add and New update an item matching both
			// id and session kind, or create one. Update changes the first item with the id
			// whatever its kind. Any other status throws, and the exception is caught in
			// ProcessComments.
			var infoStatus = norsavanComment.InfoStatus.Value;
			switch (infoStatus)
			{
				case InfoStatus.InfoStatusValue.Delete:
					Comments.RemoveFirstIf(c => c.Id == norsavanComment.NorsavanId);
					break;

				case InfoStatus.InfoStatusValue.Add:
				case InfoStatus.InfoStatusValue.New:
					StraightFromMarketItem item = Comments.Find(c => c.Id == norsavanComment.NorsavanId &&
						c.IsSessionComment == norsavanComment.IsSessionComment);
					if (item != null)
					{
						item.Update(norsavanComment);
					}
					else
					{
						CommentItem newItem = creator(norsavanComment);
						AddComment(newItem);
					}
					break;

				case InfoStatus.InfoStatusValue.Update:
					Comments.DoOnFirst(c => c.Id == norsavanComment.NorsavanId, c => c.Update(norsavanComment));
					break;

				default:
					throw new InvalidOperationException("Nieznany typ  komentarza: " + norsavanComment.InfoStatus);
			}
		}

		private void ProcessComments()
		{
			try
			{
				// The whole tick runs under the lock, so the receiver callbacks wait while items
				// are built.
				lock (_straightFromMarketSynchronizatoin)
				{
					if (_sessionCommentsToProcess.Count == 0 && _marketCommentsToProcess.Count == 0)
					{
						return;
					}

					// The archive item is taken off first so new items and the sort do not leave
					// it in the middle; it is added back below.
					Boolean isArchiveRemoved = RemoveArchiveItem();

					// Session comments are applied before market comments, and each call handles
					// at most four, so one tick applies at most eight.
					Int32 commentToProcessLeft = ProcessComments(_sessionCommentsToProcess, comment => new SessionCommentItem(this, comment));

					commentToProcessLeft += ProcessComments(_marketCommentsToProcess, comment => new MarketCommentItem(this, comment));

					if (_marketCommentsToProcess.Count > 0 || _sessionCommentsToProcess.Count > 0)
					{
						if (Controller != null)
						{
							Controller.UpdateNoUnreadLabelVisibility();
						}
					}

					// Sorts only when something was processed; Sort also refreshes the borders.
					if (commentToProcessLeft > 0)
					{
						Sort();
					}

					// Added after Sort so the archive item ends up last; it also appears after the
					// first processed batch when none existed, unless _canAddArchiveItem is
					// cleared.
					if (isArchiveRemoved || commentToProcessLeft > 0)
					{
						AddGetArchiveItem();
					}

					if (Controller != null)
					{
						Controller.UpdateNoUnreadLabelVisibility();
					}

					Comments.ForEach(c => c.IsVisible.Value = true);
				}
			}
			catch (Exception)
			{
			}
		}

		private void Sort()
		{
			Comments.Sort((left, right) => left.CompareTo(right));
			UpdateItemBorders();
		}

		/// <summary>
		/// An expanded non-archive item and the item above it get the extended border, and
		/// collapsed items get the plain one. Because the item above is set after its own pass, it
		/// keeps the extended border: with items 0 to 2 and item 1 expanded, 0 goes plain and then
		/// extended, 1 extended, 2 plain.
		/// </summary>
		private void UpdateItemBorders()
		{
			for (Int32 i = 0; i < Comments.Count; i++)
			{
				StraightFromMarketItem item = Comments[i];
				if (!item.IsArchive)
				{
					if (item.IsExpanded.Value)
					{
						if (i != 0)
						{
							Comments[i - 1].ShowItemBorder.Value = false;
							Comments[i - 1].ShowExtendedItemBorder.Value = true;
						}
						item.ShowItemBorder.Value = false;
						item.ShowExtendedItemBorder.Value = true;
					}
					else
					{
						item.ShowItemBorder.Value = true;
						item.ShowExtendedItemBorder.Value = false;
					}
				}
			}
		}

		/// <summary>
		/// The unread count only grows here; adding a session item also re-evaluates the session
		/// button for the current session date.
		/// </summary>
		private void AddComment(StraightFromMarketItem comment)
		{
			Comments.Add(comment);
			if (!comment.IsRead.Value)
				_unreadMessages++;
			if (Controller != null)
			{
				Controller.UpdateUnreadMessageCount(_unreadMessages);
				if (comment.IsSessionComment)
				{
					Controller.ShowSessionButton.Value = !HasNotDate(_availableSessionDates, _sessionCommentsDate);
				}
			}
		}

		/// <summary>
		/// True when there are no dates or the date is before the first entry, which is treated as
		/// the earliest: with a list starting on day D, the day before D gives true.
		/// </summary>
		private static bool HasNotDate(List<DateTime> availableDates, DateTime date)
		{
			return availableDates == null || availableDates.Count == 0 || date < availableDates[0];
		}

		/// <summary>
		/// Requests the archive for a listed session day, or any day when force is set, and returns
		/// true. Once the date is before the list start it hides the session button and returns
		/// true without a request. Otherwise it returns false, so the caller steps back another
		/// day.
		/// </summary>
		private bool GetMoreSessionComments(DateTime date, bool force = false)
		{
			if ((_availableSessionDates != null && _availableSessionDates.Exists(d => d == date)) || force)
			{
				_tallelioClient.GetArchiveComments(false, true, true, date);
				return true;
			}
			else if (HasNotDate(_availableSessionDates, date))
			{
				if (Controller != null)
				{
					Controller.ShowSessionButton.Value = false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// With force set, both kinds are requested and the session date moves with it. Otherwise
		/// only the kinds listed for that day are requested. When neither list reaches back to the
		/// date, the archive item is removed permanently and the caller's loop ends.
		/// </summary>
		private bool GetMoreComments(DateTime date, bool force = false)
		{
			Boolean isMarket = _availableMarketDates != null && _availableMarketDates.Exists(d => d == date);
			Boolean isSession = _availableSessionDates != null && _availableSessionDates.Exists(d => d == date);
			if (force)
			{
				_sessionCommentsDate = date;
				_tallelioClient.GetArchiveComments(true, true, false, date);
				return true;
			}
			else if (isMarket || isSession)
			{
				if (isSession)
					_sessionCommentsDate = date;
				_tallelioClient.GetArchiveComments(isMarket, isSession, false, date);				
				return true;
			}
			else
			{
				Boolean isMarketFile = HasNotDate(_availableMarketDates, date);
				Boolean isSessionFile = HasNotDate(_availableSessionDates, date);
				if (isMarketFile && isSessionFile)
				{
					PermanentlyRemoveArchiveItem();
					return true;
				}
			}
			return false;
		}

		private void AddGetArchiveItem()
		{
			// At most one archive item exists, and none once PermanentlyRemoveArchiveItem has run.
			if (!_canAddArchiveItem || _archiveItem != null)
			{
				return;
			}

			_archiveItem = new ArchiveItem();
			_archiveItem.ArchiveClick += _archiveItem_ArchiveClick;
			Comments.Add(_archiveItem);
		}

		private void UpdateShowSessionButton()
		{
			if (Controller != null)
			{
				Controller.ShowSessionButton.Value = !HasNotDate(_availableSessionDates, _sessionCommentsDate);
			}
		}
	}
}

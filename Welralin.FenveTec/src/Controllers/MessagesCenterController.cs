/*
 * Shows the broker's welcome messages. On attach the list is rebuilt from the client's received
 * news, live news arrive through WelcomeNewsHandler, and OnGetMore pulls one history page at a
 * time. List changes from client callbacks are queued through UiTask.BeginInvoke. _historyPage is
 * the last page asked for, and _receivedAllPages stops paging and removes the get-more row.
 */
using System;
using System.Collections.Generic;
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;

namespace Welralin.FenveTec.Controllers
{
	/// <summary>
	/// Messages center: the broker's welcome messages, newest first, with older ones fetched page by
	/// page through the "get more" row. Expanding a message marks it read.
	/// </summary>
	public class MessagesCenterController : UiController
	{
		public readonly ItemsList<MessagesCenterItem> Items = new ItemsList<MessagesCenterItem>();
		public readonly SharedValue<bool> ShowNoMessagesLabel = new SharedValue<bool>(false);
		public readonly SharedValue<bool> WaitingForItems = new SharedValue<bool>(false);

		private readonly TallelioClient _tallelioClient = Services.Get<TallelioClient>();
		private readonly MessagesCenterItemGetMore _moreItem = new MessagesCenterItemGetMore();
		private MessagesCenterItem _expandedItem;
		private int _historyPage;
		private bool _receivedAllPages;

		public MessagesCenterController()
		{
			_tallelioClient.WelcomeNewsHandler += WelcomeNewsHandler;
		}

		protected override void OnViewAttached()
		{
			base.OnViewAttached();
			Regenerate();
		}

		public void OnViewRemoved()
		{
			_tallelioClient.WelcomeNewsHandler -= WelcomeNewsHandler;
		}

		public void OnSendMessage() => MessagesCenterContent.SendMessage();

		/// <summary>
		/// Asks for the next page of older messages.
		/// </summary>
		public void OnGetMore()
		{
			// At most one history request is in flight, and none is sent after the last page.
			if (WaitingForItems.Value || _receivedAllPages)
				return;

			WaitingForItems.Value = true;
			// The page number advances before sending, and NewsHistoryHandler steps it back when
			// the answer is invalid. For example, a failed page 3 leaves _historyPage at 2, and
			// the next tap asks for page 3 again.
			var request = new NewsHistoryRequest { NorsavanPageNumber = ++_historyPage };
			request.NewsHistoryHandler += NewsHistoryHandler;
			_tallelioClient.NewsHistory(request);
		}

		private void NewsHistoryHandler(object sender, NewsHistoryEventArgs args)
		{
			UiTask.BeginInvoke(() =>
			{
				WaitingForItems.Value = false;
				if (!args.IsValid)
				{
					_historyPage--;
					return;
				}

				_receivedAllPages = args.ReceiveAllPages;
				_tallelioClient.AddHistoryWelcomeMessage(args.NewsHistory);
				args.NewsHistory.ForEach(AddNews);
				UpdateMoreItem();
			});
		}

		private void WelcomeNewsHandler(object sender, NewsEventArgs args)
		{
			UiTask.BeginInvoke(() => AddNews(args.NewNews));
		}

		private void Regenerate()
		{
			// Handlers are detached before clearing, so items dropped from the list no longer
			// change the expanded state.
			Items.ForEach(item => item.ExpandedHandler -= ItemExpandedHandler);
			Items.Clear();
			_expandedItem = null;

			foreach (News news in _tallelioClient.ReceivedWelcomeNews)
				AddNews(news);

			UpdateMoreItem();
		}

		private void AddNews(News news)
		{
			// Null news and news whose NewsId is already listed are skipped, so history that
			// overlaps live news is not added twice.
			if (news == null || Items.Find(item => item.Id == news.NewsId) != null)
				return;

			var newItem = new MessagesCenterItem(news);
			newItem.ExpandedHandler += ItemExpandedHandler;
			Items.Add(newItem);
			Items.Sort((left, right) => left.CompareTo(right));
			ShowNoMessagesLabel.Value = false;
		}

		private void UpdateMoreItem()
		{
			if (_receivedAllPages)
				Items.Remove(_moreItem);
			else if (!Items.Contains(_moreItem))
				Items.Add(_moreItem);

			// The empty label shows only when every page is in and nothing was found. The get-more
			// row has been removed by then, so Count counts messages alone.
			ShowNoMessagesLabel.Value = _receivedAllPages && Items.Count == 0;
		}

		/// <summary>
		/// Only one message stays expanded.
		/// </summary>
		private void ItemExpandedHandler(object sender, EventArgs args)
		{
			if (_expandedItem != null && _expandedItem != sender)
				_expandedItem.IsExpanded.Value = false;

			_expandedItem = (MessagesCenterItem)sender;
		}
	}
}

/*
 * Keeps the active account's outlook news as a sorted list, with a "more" row until the user asks
 * for more news for that account. The list is rebuilt from the news TallelioClient already holds
 * whenever the view attaches, the account changes, or a news event carries no message. Single news
 * items pushed by the client are added one by one on the UI thread. The constructor subscribes to
 * the client and settings events, and OnViewRemoved must be called to unsubscribe.
 */
using System;
using System.Collections.Generic;
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using ElteVex.EnumTools;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;

namespace Welralin.FenveTec.Controllers
{
	public class OutlookController : UiController
	{
		public OutlookController()
		{
			_tallelioClient.OutlookNewsHandler += OutlookControllerOutlookNewsHandler;
			_tallelioClient.StatusChangedHandler += TallelioStatusChangedHandler;
			SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged += OnActiveAccountChanged;
		}

		public readonly ItemsList<OutlookMessage> Items = new ItemsList<OutlookMessage>();
		public readonly SharedValue<bool> ShowNoMessagesLabel = new SharedValue<bool>(false);
		
		private readonly OutlookMessageMoreButton _moreButton = new OutlookMessageMoreButton();
		/// <summary>
		/// Accounts for which "more" has been clicked. It is cleared on log-off, so the button
		/// comes back in the next session.
		/// </summary>
		private readonly HashSet<string> _moreButtonClickedForAccount = new HashSet<string>();
		private readonly TallelioClient _tallelioClient = Services.Get<TallelioClient>();
        
        protected override void OnViewAttached()
		{
			base.OnViewAttached();
            Regenerate();
		}

        public void OnViewRemoved()
		{
            _tallelioClient.OutlookNewsHandler -= OutlookControllerOutlookNewsHandler;
            _tallelioClient.StatusChangedHandler -= TallelioStatusChangedHandler;
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged -= OnActiveAccountChanged;
        }

        private void OnActiveAccountChanged()
        {
            Regenerate();
        }

        /// <summary>
        /// Records the click for the current account before the request is sent, so incoming news
        /// no longer adds the button back.
        /// </summary>
        public void OnGetMoreNews()
		{
            ShowNoMessagesLabel.Value = false;
            _moreButtonClickedForAccount.Add(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber);

            Items.Remove(_moreButton);
			_tallelioClient.SendNews(OutlookReadMessagesRequest.GenerateOutlookAdditionalRequestMessage(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber));
        }

        private void TallelioStatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
        {
            if(args.NorsavanClientStatus == TallelioClientStatus.LoggedOff)
            {
                UiTask.BeginInvoke(() =>
                {
                    _moreButtonClickedForAccount.Clear();
                });
            }
        }

        private void OutlookControllerOutlookNewsHandler(object sender, NewsEventArgs args)
        {
            if(args.NewNews != null)
            {
                // Incoming news is ignored when it belongs to another account, when its id is
                // already listed, or when its type is X.
                UiTask.BeginInvoke(() =>
                                                {
                    if(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber.Equals(args.NewNews.AccountNumer))
                    {
                        if (IsItemOnList(args.NewNews.NewsId))
                        {
                            return;
                        }
                        if(args.NewNews.OutlookType.Value == OutlookType.OutlookTypeValue.X)
                        {
                            return;// pomijanie X (BRAK)
                        }
                        Items.Add(new OutlookMessage(args.NewNews));
                        ManageShowMoreButton();
                        ShowNoMessagesLabel.Value = false;
                        Sort();
                    }
                });
            }
            else
            {
                // An event without a news item triggers a full rebuild from the client's stored
                // news.
                UiTask.BeginInvoke(Regenerate);
            }
        }

		private void Sort()
		{
			Items.Sort((messageOne, messageTwo) => messageOne.CompareTo(messageTwo));
		}

        private bool IsItemOnList(int newsId)
        {
            for(int i = 0; i < Items.Count; ++i)
            {
                if(Items[i].Id == newsId)
                {
                    return true;
                }
            }
            return false;
        }

		private void Regenerate()
		{
			Items.Clear();
            
			// News with no messages is skipped. The "no messages" label still looks at the raw
			// count, so a list of only empty news shows neither rows nor the label.
			List<News> tmpNews = _tallelioClient.ReceivedOutlookNewsForAccount(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber);
		    foreach(News news in tmpNews)
		    {
		        if(!IsItemOnList(news.NewsId) &&
                    news.Messages.Count > 0)
		        {
		            var newItem = new OutlookMessage(news);
                    Items.Add(newItem);
                }
		    }

            ShowNoMessagesLabel.Value = tmpNews.Count == 0;
            if(tmpNews.Count > 0)
            {
                ManageShowMoreButton();
            }

            Sort();
		}

        /// <summary>
        /// Adds the "more" row while the active account has not used it yet and removes it
        /// otherwise. It never adds a second copy.
        /// </summary>
        private void ManageShowMoreButton()
        {
            if(!_moreButtonClickedForAccount.Contains(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber))
            {
                if(!Items.Contains(_moreButton))
                {
                    Items.Add(_moreButton);
                }
            }
            else
            {
                if(Items.Contains(_moreButton))
                {
                    Items.Remove(_moreButton);
                }
            }
        }
	}
}

/*
 * Shows a live, filterable list of news items from a Tallelio client, either today's news or the
 * results of a user-defined filter. Network callbacks for subscription pushes and search results
 * never change the visible list directly; they queue PapNews under a shared lock. A timer callback
 * drains that queue into PapItems, merging by id, putting newer items on top and appending a
 * trailing "more" entry while results are incomplete. The filter lives in a static field, so every
 * instance of this content shares it. Login events, visibility changes and the toolbar restart or
 * clear the subscription and searches.
 */
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.DataObject;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using ElteVex;
using ElteVex.EventArguments;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welralin.FenveTec.Panels
{
    public class PapContent : SinglePanelContent<PapController, PapContent>, IPapReceiver
    {
        /// <summary>
        /// Search criteria for the panel; because the constructor is private, instances come only
        /// from CreateDefault or Copy.
        /// </summary>
        public class Filter
        {
            /// <summary>
            /// Set by the filtered-search handler once the server reports all results; AddMoreItem
            /// reads it to decide whether a "more" entry is still needed.
            /// </summary>
            public bool ReveivedAll { get; internal set; }
            public DateTime? DateFrom;
            public DateTime? DateTo;
            public string Phrase;
            public bool SearchInBody;

            private Filter()
            {
                Phrase = string.Empty;
            }

            public static Filter CreateDefault()
            {
                return new Filter();
            }

            /// <summary>
            /// Builds a new Filter with the same values, so callers of CurrentFilter can edit the
            /// result without changing the shared filter.
            /// </summary>
            public Filter Copy()
            {
                return new Filter
                {
                    DateFrom = DateFrom,
                    DateTo = DateTo,
                    Phrase = new string(Phrase.ToCharArray()),
                    SearchInBody = SearchInBody,
                    ReveivedAll = ReveivedAll,
                };
            }

            /// <summary>
            /// Returns both dates as day.month.year joined by " - ", or an empty string when either
            /// date is missing.
            /// </summary>
            public string DatesToString()
            {
                if (DateFrom != null && DateTo != null)
                {
                    return string.Format("{0} - {1}", DateFrom.Value.ToString("dd.MM.yyyy"), DateTo.Value.ToString("dd.MM.yyyy"));
                }
                return string.Empty;
            }

            public string FormatShortDateFrom()
            {
                if (DateFrom == null)
                {
                    return string.Empty;
                }
                return DateTimeHelper.FormatShortDate(DateFrom.Value);
            }

            public string FormatShortDateTo()
            {
                if (DateTo == null)
                {
                    return string.Empty;
                }
                return DateTimeHelper.FormatShortDate(DateTo.Value);
            }

            /// <summary>
            /// Only the dates and the phrase count here: a filter with just SearchInBody set is
            /// still empty, so applying it starts no search.
            /// </summary>
            internal bool IsEmpty()
            {
                return DateFrom == null && DateTo == null && string.IsNullOrEmpty(Phrase);
            }
        }

        #region Fields

        /// <summary>
        /// Static, so the active filter is shared by every PapContent instance and by the static
        /// CurrentFilter property; ClearFilterData resets it to the default.
        /// </summary>
        private static Filter _currentFilter = Filter.CreateDefault();
        private readonly ElteVex.Provider.ProviderBase _rsqlClient;
        private readonly TallelioClient _tallelioClient;
        private readonly NomServiceProvider _nomServicesProvider;
        /// <summary>
        /// Filter search in progress: set in ApplyFilter, and stopped and cleared in
        /// ClearFilterRequest.
        /// </summary>
        private PapSearchNewsRequest _papSearchNewsRequest;
        /// <summary>
        /// Current-day search in progress: set in SubscribeCurrentDayPap, and stopped and cleared
        /// in ClearCurrentDayRequest.
        /// </summary>
        private PapSearchNewsRequest _papCurrentDayRequest;
        /// <summary>
        /// Tracks the single expanded item kept by PapItem_ExpandedHandler.
        /// </summary>
        private PapItem _expandedItem;
        /// <summary>
        /// Trailing entry appended by AddMoreItem while results are incomplete; null when the list
        /// has none.
        /// </summary>
        private PapItemMore _moreItem;
        /// <summary>
        /// Becomes true once the current-day search reports that all news was received; AddMoreItem
        /// reads it when no filter is set.
        /// </summary>
        private bool _receivedCurrentDayAll;
        /// <summary>
        /// Guards PapItems, the pending queue, both requests and the more entry; a C# lock is
        /// reentrant, so helpers that lock again can be called from inside it.
        /// </summary>
        private readonly object _papSynchronizatoin = new object();
        /// <summary>
        /// Each callback drains the pending queue; Trashed disposes it and sets it to null.
        /// </summary>
        private NomTimer _prepareItemsTimer = new NomTimer(1000);
        /// <summary>
        /// News waiting for ProcessPapNews to merge it into PapItems; handlers on other threads
        /// fill it.
        /// </summary>
        private readonly List<PapNews> _papNewsToProcess = new List<PapNews>();
        /// <summary>
        /// The list shown to the user; CreateController hands this same instance to PapController,
        /// so the controller sees every change made here.
        /// </summary>
        private readonly ItemsList<PapItemBase> PapItems = new ItemsList<PapItemBase>();

        #endregion
        #region Ctor

        /// <summary>
        /// Starts the drain timer at once and hooks client, login and theme events; Trashed undoes
        /// each of these hooks.
        /// </summary>
        public PapContent()
        {
            Title = nameof(Localized.PapControllerTitle).Localized();
            VisibleChanged += PapVisibleChanged;
            _rsqlClient = ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.Rsql);
            _tallelioClient = Welralin.CommonUi.Services.Get<TallelioClient>();
            _nomServicesProvider = Welralin.CommonUi.Services.Get<NomServiceProvider>();
            _prepareItemsTimer.Callback += _prepareItemsTimer_Callback;
            _prepareItemsTimer.AutoRise = true;
            _prepareItemsTimer.Start();
            _nomServicesProvider.ShowLoginPopupHandler += OnShowLoginPopupHandler;
            _rsqlClient.StatusEventHandler += _rsqlClient_StatusEventHandler;
            _tallelioClient.StatusChangedHandler += _tallelioClient_StatusChangedHandler;
            CommonSettings.Instance.ThemeChanged += PapContent_ThemeChanged;
        }
        #endregion

        #region Protected Methods

        protected override string SmallPanelPath { get { return "[BRAND]/Views/Pap"; } }
        protected override string NarrowPanelPath { get { return "[BRAND]/Views/Pap"; } }
        protected override string BigPanelPath { get { return "[BRAND]/Views/Pap"; } }
        protected override PanelType PanelType { get { return PanelType.STS; } }

        /// <summary>
        /// Stops both the filter search and the subscription, disposes the timer and unhooks every
        /// event hooked in the constructor, then empties the list and the queue under the lock.
        /// </summary>
        public override void Trashed()
        {
            base.Trashed();
            ClearFilterRequest();
            if (_prepareItemsTimer != null)
            {
                _prepareItemsTimer.Dispose();
                _prepareItemsTimer = null;
            }
            _nomServicesProvider.ShowLoginPopupHandler -= OnShowLoginPopupHandler;
            _rsqlClient.StatusEventHandler -= _rsqlClient_StatusEventHandler;
            _tallelioClient.StatusChangedHandler -= _tallelioClient_StatusChangedHandler;
            _tallelioClient.StopSubscribePap();
            CommonSettings.Instance.ThemeChanged -= PapContent_ThemeChanged;
            lock (_papSynchronizatoin)
            {
                ClearFilterRequest();
                ClearPapList();
                _papNewsToProcess.Clear();
            }
        }

        public override int FillToolbar()
        {
            Toolbar toolbar = ToolbarController.Current.Toolbar;
            ToolbarSection toolbarSection = toolbar.AddSection(nameof(Localized.PapContentFilterToolbarSection).Localized());
            // The clear-filter item is enabled only while a filter is set.
            bool isFilterEmpty = IsFilterEmpty;

            toolbarSection.AddItem(nameof(Localized.PapContentFilterToolbarFilter).Localized(), "[BRAND]/Ui/Toolbar/OperationsFilter", true, delegate
            {
                OnFilter();
            }, false);

            toolbarSection.AddItem(nameof(Localized.PapContentFilterToolbarClearFilter).Localized(), "[BRAND]/Ui/Toolbar/CancelFilter", !isFilterEmpty, delegate
            {
                base.Controller.OnClearFilter();
            }, false);

            ToolbarSection toolbarSection2 = toolbar.AddSection(nameof(Localized.PapContentFilterToolbarNavigation).Localized());
            // Reads the first entry under the lock but calls the controller outside it; nothing
            // happens when the list is empty or there is no controller.
            toolbarSection2.AddItem(nameof(Localized.PapContentFilterToolbarBegingList).Localized(), "[BRAND]/Ui/Toolbar/ListsBeginning", true, delegate
            {
                PapItem papItem = null;
                lock (_papSynchronizatoin)
                {
                    if (PapItems.Count > 0)
                    {
                        papItem = PapItems[0].ToPapItem();
                    }
                }
                if (Controller != null && papItem != null)
                {
                    Controller.OnShowItem(papItem);
                }
            }, false);
            return base.FillToolbar();
        }

        /// <summary>
        /// Subscription batches are accepted only while no filter is set; with a filter active the
        /// list holds search results, so the batch is dropped.
        /// </summary>
        void IPapReceiver.OnSubscribe(List<PapNews> papNews)
        {
            lock (_papSynchronizatoin)
            {
                if (_currentFilter.IsEmpty())
                {
                    AddPapNewsRange(papNews);
                }
            }
        }

        /// <summary>
        /// Runs on a background task. A pushed item is dropped while a filter is active whose end
        /// date isn't today, including a filter with no end date. Otherwise it is queued only if
        /// the list is empty or the item is no older than the current first item. Example: with the
        /// first item at 10:00, news at 10:05 is queued and news at 09:55 is dropped.
        /// </summary>
        void IPapReceiver.OnPapNews(PapNews papNews)
        {
            Task.Run(() =>
            {
                lock (_papSynchronizatoin)
                {
                    if (!_currentFilter.IsEmpty() && _currentFilter.DateTo?.Date != DateTime.Now.Date)
                    {
                        return;
                    }
                    var firstPapItem = PapItems.Count > 0 ? PapItems[0].ToPapItem() : null;
                    if (firstPapItem == null || firstPapItem.PapDateTime <= papNews.PapDateTime)
                    {
                        _papNewsToProcess.Add(papNews);
                        Controller.SetAditionalMessage(string.Empty);
                    }
                }
            });
        }

        /// <summary>
        /// Opens the filter screen on the side of the current panel instance; does nothing when no
        /// instance is current.
        /// </summary>
        internal static void OnFilter()
        {
            if (Current != null)
            {
                Disposition.ShowScreen("[BRAND]/Views/PapFilter", false, Current.DispositionSide);
            }
        }

        /// <summary>
        /// The filter is stored even when empty, but an empty one starts no search and leaves the
        /// list as it is.
        /// </summary>
        internal void OnApplyFilter(Filter filter)
        {
            _currentFilter = filter;
            if (_currentFilter.IsEmpty())
            {
                return;
            }
            ApplyFilter();
        }

        /// <summary>
        /// Order matters: the data is reset first, so SubscribePap sees an empty filter and starts
        /// a fresh current-day search.
        /// </summary>
        internal void OnClearFilter()
        {
            ClearFilterData();
            Controller.CheckAndUpdateState();
            SubscribePap();
        }

        /// <summary>
        /// Re-sends the active request, preferring the filter search over the current-day one, then
        /// removes the trailing more entry; ProcessPapNews adds a new one if results are still
        /// incomplete.
        /// </summary>
        internal void OnGetMoreFilter()
        {
            lock (_papSynchronizatoin)
            {
                if (_papSearchNewsRequest != null)
                {
                    _tallelioClient.SearchPap(_papSearchNewsRequest);
                }
                else if (_papCurrentDayRequest != null)
                {
                    _tallelioClient.SearchPap(_papCurrentDayRequest);
                }
                RemoveFilterMoreItem();
            }
        }

        /// <summary>
        /// PapItems is passed in, so the controller displays this panel's own list instance.
        /// </summary>
        protected override PapController CreateController(string panelId)
        {
            return new PapController(this, CanShowHeaders(panelId), PapItems);
        }

        /// <summary>
        /// Fires on both showing and hiding; when no subscription exists it tries to subscribe,
        /// which succeeds only while the panel is visible.
        /// </summary>
        private void PapVisibleChanged(object sender, EventArgs e)
        {
            if (_tallelioClient != null)
            {
                if (!_tallelioClient.IsSubscribePap())
                {
                    SubscribePapWhenVisibleDisconect();
                }
            }
        }

        /// <summary>
        /// Re-themes every entry in the list after the application theme changes.
        /// </summary>
        private void PapContent_ThemeChanged()
        {
            PapItems.ForEach((pap) =>
            {
                pap.ToPapItem().UpdateTheme();
            });
        }

        private void _prepareItemsTimer_Callback(object sender, EventArgs e)
        {
            ProcessPapNews();
        }

        /// <summary>
        /// Registers this object as the receiver of pushed news, then fills the list by the stored
        /// filter or, when none is set, with today's news.
        /// </summary>
        private void SubscribePap()
        {
            _tallelioClient.SubscribePap(this);
            if (!_currentFilter.IsEmpty())
            {
                ApplyFilter();
            }
            else
            {
                SubscribeCurrentDayPap();
            }
        }

        /// <summary>
        /// Subscribes only when the panel is visible, both clients exist and the Tallelio client
        /// can process requests. It returns whether it subscribed, so the status handlers can fall
        /// back to CheckAndUpdateState.
        /// </summary>
        private bool SubscribePapWhenVisibleDisconect()
        {
            if (Visible && _tallelioClient != null && _rsqlClient != null && _tallelioClient.CanProcessRequest)
            {
                SubscribePap();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches titles only, from today's date to today's date. The list and the queue are
        /// cleared under the lock before the request is sent, and the send itself happens outside
        /// the lock.
        /// </summary>
        private void SubscribeCurrentDayPap()
        {
            var request = new PapSearchNewsRequest
            {
                DateFrom = DateTime.Now.Date,
                DateTo = DateTime.Now.Date,
                Phrase = string.Empty,
                SearchType = NorsavanSearchColumn.NorsavanSearchColumnValue.Title
            };
            request.PapFilterNewsEventHandler += PapCurrentDayEventHandler;
            lock (_papSynchronizatoin)
            {
                _papCurrentDayRequest = request;
                ClearPapList();
                _papNewsToProcess.Clear();
            }
            _tallelioClient.SearchPap(_papCurrentDayRequest);
        }

        /// <summary>
        /// Handles current-day results on a background task. A valid or final batch is queued. On
        /// the final batch the more entry is removed, and if both the list and the batch are empty,
        /// progress is hidden and the no-items message is shown. Any other reply removes the more
        /// entry and shows an error box.
        /// </summary>
        private void PapCurrentDayEventHandler(object sender, PapFilterNewsEventArgs args)
        {
            Task.Run(() =>
            {
                if (args.IsValid || args.ReceiveAllPapNews)
                {
                    lock (_papSynchronizatoin)
                    {
                        _receivedCurrentDayAll = args.ReceiveAllPapNews;
                        AddPapNewsRange(args.ListPapNews);
                        if (args.ReceiveAllPapNews)
                        {
                            RemoveFilterMoreItem();
                            if (PapItems.Count == 0)
                            {
                                if (args.ListPapNews == null || args.ListPapNews.Count == 0)
                                {
                                    Controller.ShowProgress(false);
                                    Controller.SetAditionalMessage(nameof(Localized.PapNoItems).Localized());
                                }
                            }
                        }
                    }
                }
                else
                {
                    RemoveFilterMoreItem();
                    BosMessageBox.Show(":papError_Text", ":papInfo_Title", args);
                }
            });
        }

        /// <summary>
        /// When the login popup appears, the subscription is stopped at once, and the list, the
        /// filter and the current-day request are cleared on a background task.
        /// </summary>
        private void OnShowLoginPopupHandler(object sender, EventArgs e)
        {
            _tallelioClient.StopSubscribePap();
            Task.Run(() =>
            {
                lock (_papSynchronizatoin)
                {
                    ClearPapList();
                    ClearFilterData();
                    ClearCurrentDayRequest();
                }
            });
        }

        /// <summary>
        /// After the main server reports Logged, the panel resubscribes if it can; otherwise only
        /// the controller state is refreshed.
        /// </summary>
        private void _rsqlClient_StatusEventHandler(object sender, ProviderStatusEventArgs args)
        {
            if (args.Status == ElteVex.Enums.MainServerStatus.Logged && !SubscribePapWhenVisibleDisconect())
            {
                CheckAndUpdateState();
            }
        }

        /// <summary>
        /// After the Tallelio client reports Login, the panel resubscribes if it can; otherwise
        /// only the controller state is refreshed.
        /// </summary>
        private void _tallelioClient_StatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
        {
            if (args.NorsavanClientStatus == TallelioClientStatus.Login && !SubscribePapWhenVisibleDisconect())
            {
                CheckAndUpdateState();
            }
        }

        /// <summary>
        /// Marks the filter search as stopped and unhooks its handler before dropping it, so its
        /// further results are no longer handled here.
        /// </summary>
        private void ClearFilterRequest()
        {
            lock (_papSynchronizatoin)
            {
                if (_papSearchNewsRequest != null)
                {
                    _papSearchNewsRequest.StopProcess = true;
                    _papSearchNewsRequest.PapFilterNewsEventHandler -= PapFilterNewsEventHandler;
                    _papSearchNewsRequest = null;
                }
                RemoveFilterMoreItem();
            }
        }

        /// <summary>
        /// Marks the current-day search as stopped and unhooks its handler before dropping it, so
        /// its further results are no longer handled here.
        /// </summary>
        private void ClearCurrentDayRequest()
        {
            lock (_papSynchronizatoin)
            {
                if (_papCurrentDayRequest != null)
                {
                    _papCurrentDayRequest.StopProcess = true;
                    _papCurrentDayRequest.PapFilterNewsEventHandler -= PapCurrentDayEventHandler;
                    _papCurrentDayRequest = null;
                }
            }
        }

        /// <summary>
        /// Handles filter results on a background task, and queues batches only while a filter is
        /// still set. On the final batch the more entry is removed. The message is cleared when the
        /// batch has items; when it is empty or null, progress is hidden and the no-filtered-items
        /// message is shown.
        /// </summary>
        private void PapFilterNewsEventHandler(object sender, PapFilterNewsEventArgs args)
        {
            Task.Run(() =>
            {
                if (args.IsValid || args.ReceiveAllPapNews)
                {
                    lock (_papSynchronizatoin)
                    {
                        if (!_currentFilter.IsEmpty())
                        {
                            _currentFilter.ReveivedAll = args.ReceiveAllPapNews;
                            AddPapNewsRange(args.ListPapNews);
                        }
                        if (args.ReceiveAllPapNews)
                        {
                            RemoveFilterMoreItem();
                            if (args.ListPapNews?.Count > 0)
                            {
                                Controller.SetAditionalMessage(string.Empty);
                            }
                            else
                            {
                                Controller.ShowProgress(false);
                                Controller.SetAditionalMessage(nameof(Localized.PapNoFilteredItems).Localized());
                            }
                        }
                    }
                }
                else
                {
                    RemoveFilterMoreItem();
                    BosMessageBox.Show(":papError_Text", ":papInfo_Title", args);
                }
            });
        }

        /// <summary>
        /// Callers hold the lock; a null or empty batch is ignored and leaves the message
        /// unchanged.
        /// </summary>
        private void AddPapNewsRange(List<PapNews> papnews)
        {
            if (papnews?.Count > 0)
            {
                _papNewsToProcess.AddRange(papnews);
                Controller.SetAditionalMessage(string.Empty);
            }
        }

        /// <summary>
        /// Returns false when no more entry is tracked. The entry is removed only if it is still
        /// the last list element, but the reference is cleared in either case.
        /// </summary>
        private bool RemoveFilterMoreItem()
        {
            lock (_papSynchronizatoin)
            {
                if (_moreItem == null)
                {
                    return false;
                }
                var papItemsCount = PapItems.Count;
                if (papItemsCount > 0 && PapItems[papItemsCount - 1] is PapItemMore)
                {
                    PapItems.RemoveAt(papItemsCount - 1);
                }
                _moreItem = null;
                return true;
            }
        }

        /// <summary>
        /// Unhooks the expand handler from each PapItem before clearing, so removed items no longer
        /// call into this panel; every caller holds the lock.
        /// </summary>
        private void ClearPapList()
        {
            PapItems.ForEach(p =>
            {
                if (p is PapItem)
                {
                    p.ToPapItem().ExpandedHandler -= PapItem_ExpandedHandler;
                }
            });
            PapItems.Clear();
        }

        /// <summary>
        /// Keeps at most one item expanded: expanding a second item calls PapClick on the first,
        /// then tracks the new one and asks the controller to keep it visible. Collapsing the
        /// tracked item forgets it, and borders are recomputed in both cases.
        /// </summary>
        private void PapItem_ExpandedHandler(object sender, ExpandedEvent args)
        {
            if (args.Expanded)
            {
                if (_expandedItem != null && _expandedItem != sender)
                {
                    _expandedItem.PapClick();
                }
                _expandedItem = (PapItem)sender;
                if (Controller != null)
                {
                    Controller.LockVisibleItem(_expandedItem);
                }
            }
            else if (_expandedItem != null && _expandedItem == sender)
            {
                _expandedItem.IsExpanded.Value = false;
                _expandedItem = null;
            }
            UpdateItemBorders();
        }

        /// <summary>
        /// An expanded item and the item above it show the extended border, and all other items
        /// lose it. Example: with item 2 expanded, item 1 is first set false because it is
        /// collapsed, then set true when index 2 is reached, so the later write wins. An expanded
        /// item at index 0 has no item above it.
        /// </summary>
        private void UpdateItemBorders()
        {
            for (int index = 0; index < PapItems.Count; index++)
            {
                var papItem = PapItems[index] as PapItem;
                if (papItem != null)
                {
                    if (papItem.IsExpanded.Value)
                    {
                        if (index != 0)
                        {
                            PapItems[index - 1].ToPapItem().ShowExtendedItemBorder.Value = true;
                        }
                        papItem.ShowExtendedItemBorder.Value = true;
                    }
                    else
                    {
                        papItem.ShowExtendedItemBorder.Value = false;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the list with a new server search built from the current filter; SearchInBody
        /// switches to a full-text search. An earlier search is stopped and unhooked first.
        /// </summary>
        private void ApplyFilter()
        {
            ClearFilterRequest();
            if (Controller != null)
            {
                Controller.UpdateFilterTexts(_currentFilter);
            }
            PapSearchNewsRequest request = new PapSearchNewsRequest
            {
                DateFrom = _currentFilter.DateFrom,
                DateTo = _currentFilter.DateTo,
                Phrase = _currentFilter.Phrase,
                SearchType = _currentFilter.SearchInBody ? NorsavanSearchColumn.NorsavanSearchColumnValue.TitleAndDescription : NorsavanSearchColumn.NorsavanSearchColumnValue.Title
            };
            request.PapFilterNewsEventHandler += PapFilterNewsEventHandler;
            lock (_papSynchronizatoin)
            {
                _papSearchNewsRequest = request;
                ClearPapList();
                _papNewsToProcess.Clear();
            }
            if (Controller != null)
            {
                Controller.ShowProgress(true);
                Controller.ActiveFilter.Value = true;
            }
            // The request is sent outside the lock; its handler takes the lock itself when results
            // arrive.
            _tallelioClient.SearchPap(_papSearchNewsRequest);
        }

        /// <summary>
        /// Resets the shared filter to the default, stops the filter search and empties the list
        /// and the queue, then clears the controller's filter texts and turns off its active-filter
        /// flag. The current-day request is left as it is.
        /// </summary>
        private void ClearFilterData()
        {
            _currentFilter = Filter.CreateDefault();
            ClearFilterRequest();
            lock (_papSynchronizatoin)
            {
                ClearPapList();
                _papNewsToProcess.Clear();
            }
            if (Controller != null)
            {
                Controller.UpdateFilterTexts(null);
                Controller.ActiveFilter.Value = false;
            }
        }

        /// <summary>
        /// Runs the controller's state check on a background task while holding the lock, so the
        /// check sees the list unchanged by other handlers.
        /// </summary>
        private void CheckAndUpdateState()
        {
            Task.Run(() =>
            {
                lock (_papSynchronizatoin)
                {
                    Controller.CheckAndUpdateState();
                }
            });
        }
        /// <summary>
        /// Timer callback. Under the lock, each queued item updates the existing PapItem with the
        /// same id, or becomes a new item that goes on top when it is no older than the current
        /// first item and at the end otherwise. Example: with the first item at 10:00, a new 10:05
        /// item goes first and a new 09:50 item goes last. The more entry is removed before
        /// merging, so index 0 is a real item, and it is added back afterwards.
        /// </summary>
        private void ProcessPapNews()
        {
            // An exception is swallowed; the queue then keeps its contents, because it is cleared
            // only after the loop.
            try
            {
                lock (_papSynchronizatoin)
                {
                    if (_papNewsToProcess.Count > 0)
                    {
                        if (Controller != null)
                        {
                            Controller.ShowProgress(false);
                        }
                        RemoveFilterMoreItem();
                        foreach (PapNews papNews in _papNewsToProcess)
                        {
                            var existingPapItem = PapItems.Find(pni => pni is PapItem && pni.ToPapItem().BosId == papNews.NorsavanId) as PapItem;
                            if (existingPapItem != null)
                            {
                                existingPapItem.Update(papNews);
                            }
                            else
                            {
                                var papItem = new PapItem(papNews);
                                papItem.ExpandedHandler += PapItem_ExpandedHandler;
                                papItem.Visible.Value = true;
                                if (PapItems.Count > 0 && PapItems[0].ToPapItem().PapDateTime <= papItem.PapDateTime)
                                {
                                    PapItems.Insert(0, papItem);
                                }
                                else
                                {
                                    PapItems.Add(papItem);
                                }
                            }
                        }
                        _papNewsToProcess.Clear();
                        AddMoreItem();
                        UpdateItemBorders();
                        if (PapItems.Count > 0)
                        {
                            CheckAndUpdateState();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the more entry only when none exists and the active mode has not yet received all
        /// results: the filter's ReveivedAll when a filter is set, otherwise
        /// _receivedCurrentDayAll.
        /// </summary>
        private void AddMoreItem()
        {
            lock (_papSynchronizatoin)
            {
                if (_moreItem != null || (!_currentFilter.IsEmpty() ? _currentFilter.ReveivedAll : _receivedCurrentDayAll))
                {
                    return;
                }
                _moreItem = new PapItemMore();
                PapItems.Add(_moreItem);
            }
        }
        public bool IsFilterEmpty
        {
            get
            {
                return _currentFilter.IsEmpty();
            }
        }

        /// <summary>
        /// Returns a copy, so callers can't change the shared filter through it.
        /// </summary>
        public static Filter CurrentFilter { get { return _currentFilter.Copy(); } }
        #endregion
    }
}

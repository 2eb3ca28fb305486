/*
 * Drives a list of macro calendar entries for one chosen day. The client pushes MacroCalendar
 * records through OnSubscribe and OnCalendar, which queue them under a lock, and Update drains
 * that queue five at a time every half second into MacroCalendarItems. The chosen day is held in
 * static fields, so every instance shares it and it outlives the view. OnAvaliableDatesChange
 * moves the day onto a date the server offers and resubscribes. Provider status events resubscribe
 * while the view is visible, or otherwise check whether the day rolled over. OnViewAdded and
 * OnViewRemoved swap the login-popup handler: while shown, a popup stops the subscription and
 * empties the list; while removed, it only resets the day.
 */
using EvroMex;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.Enums;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi.Controllers;
using static Welralin.CommonUi.Views.UiHorizontalSelector;
using Welralin.CommonUi.Extensions;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using ElteVex.Provider;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welralin.CommonUi;
using ElteVex.EventArguments;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Views;
using System.Linq;

namespace Welralin.FenveTec.Controllers
{
    public class MacroCalendarController : IconHeaderController, ICalendarReceiver<MacroCalendar>
    {
        /// <summary>
        /// Static, so a day picked in one instance is kept for the next one; UpdateCurrentDate is
        /// its only writer and keeps _isToday in step.
        /// </summary>
        private static DateTime _currentDate = DateTime.Today;
        /// <summary>
        /// True when the chosen day was today at the moment it was set; CheckAndUpdateState follows
        /// a midnight roll-over only in that case.
        /// </summary>
        private static bool _isToday = true;
        /// <summary>
        /// Guards the pending queue, the shown list and the current day across the UI thread,
        /// worker tasks and client callbacks.
        /// </summary>
        private readonly Object _macroCalendarSynchronization = new Object();
        private readonly ProviderBase _rsqlClient;
        private readonly TallelioClient _tallelioClient;
        private readonly NomServiceProvider _nomServicesProvider;
        /// <summary>
        /// Records waiting to be merged, kept sorted by SortItemsToProcess after every addition.
        /// </summary>
        private readonly List<MacroCalendar> _calendarsToProcess = new List<MacroCalendar>();

        /// <summary>
        /// The one item currently expanded, or null; expanding another item collapses this one.
        /// </summary>
        private MacroCalendarItem _expandedItem = null;
        /// <summary>
        /// Countdown in the units Update receives; it is reset to 0.5 after each drain.
        /// </summary>
        private float _timeToUpdateList;
        private bool _isVisible;
        private UiListBox _list;

        public readonly ItemsList<MacroCalendarItem> MacroCalendarItems = new ItemsList<MacroCalendarItem>();
        public readonly bool ShowHeaders;

        public readonly SharedValue<ITitleElement> SelectedDate = new SharedValue<ITitleElement>();
        public readonly ItemsList<SelectorDateElement> AvaliableDates = new ItemsList<SelectorDateElement>();
        public readonly SharedString ShownDate = new SharedString();
        public readonly SharedValue<bool> WaitingForItems = new SharedValue<bool>(true);    // initiate view waiting

        public MacroCalendarController(bool showHeaders)
        {
            Title = AppDictionary.Instance[":MacroCalendarTitle"];
            Icon = "Bos/Ui/Icon.MacroCalendar";
            ShowHeaders = showHeaders;

            _rsqlClient = ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.Rsql);
            _tallelioClient = Services.Get<TallelioClient>();
            // Mirrors the selected element's title into ShownDate; a null selection gives a null
            // string.
            SelectedDate.ValueChanged += (v) => ShownDate.StringValue = v?.Title;
            _nomServicesProvider = Services.Get<NomServiceProvider>();
        }

        public void OnViewAdded()
        {
            // Swaps in the instance handler in place of the static date-reset handler that
            // OnViewRemoved registered; removing a handler that is not registered does nothing.
            _nomServicesProvider.ShowLoginPopupHandler += OnShowLoginPopupHandler;
            _nomServicesProvider.ShowLoginPopupHandler -= OnShowLoginPopupHandlerClearDates;

            _rsqlClient.StatusEventHandler += _rsqlClient_StatusEventHandler;
            _tallelioClient.StatusChangedHandler += _tallelioClient_StatusChangedHandler;

            // Acts only on selector elements whose date differs from the current day, so
            // OnAvaliableDatesChange, which updates the day before setting SelectedDate, does not
            // trigger a second subscription.
            SelectedDate.ValueChanged += (v) =>
            {
                SelectorDateElement elem = v as SelectorDateElement;
                if(elem != null && elem.Date != _currentDate)
                    OnDateChange(elem.Date);
            };
        }

        /// <summary>
        /// A day picked from the available ones becomes the selected day, which shows it.
        /// </summary>
        public void OnSelectDate(SelectorDateElement date) => SelectedDate.Value = date;

        public void OnViewRemoved()
        {
            _nomServicesProvider.ShowLoginPopupHandler -= OnShowLoginPopupHandler;
            _nomServicesProvider.ShowLoginPopupHandler += OnShowLoginPopupHandlerClearDates;

            _rsqlClient.StatusEventHandler -= _rsqlClient_StatusEventHandler;
            _tallelioClient.StatusChangedHandler -= _tallelioClient_StatusChangedHandler;

            // The subscription ends when the view leaves.
            _tallelioClient.StopSubscribeMacroCalendar();
        }

        public void OnListAdded(UiListBox list)
        {
            _list = list;
        }

        public void OnExpandFinished(object item)
        {
            _list.Show(item);
        }

        public void OnSubscribe(List<DateTime> availableDates, List<MacroCalendar> calendars)
        {
            // The dates are queued to the UI thread first; the records then join the pending queue
            // and are merged later by Update.
            OnAvaliableDatesChange(availableDates);

            lock (_macroCalendarSynchronization)
            {
                _calendarsToProcess.AddRange(calendars);
                SortItemsToProcess();
            }
        }

        public void OnCalendar(MacroCalendar calendar)
        {
            lock (_macroCalendarSynchronization)
            {
                _calendarsToProcess.Add(calendar);
                SortItemsToProcess();
            }
        }

        /// <summary>
        /// Runs on the UI thread. When the current day is missing, it is moved to the next later
        /// offered date, or to the last one when all are earlier. With days 3, 5 and 9 and current
        /// day 6, ~idx is 2 and day 9 is picked; with current day 10, ~idx is 3 and day 9 is picked
        /// too. Only a moved day leads to a new subscription.
        /// </summary>
        public void OnAvaliableDatesChange(List<DateTime> availableDates)
        {
            UiTask.BeginInvoke(() =>
            {
                bool subscribe = false;
                if (availableDates.Count > 0)
                {
                    lock (_macroCalendarSynchronization)
                    {
                        // BinarySearch assumes availableDates is sorted ascending; a hit leaves
                        // the day as it is.
                        int idx = availableDates.BinarySearch(_currentDate);
                        if (idx < 0)
                        {
                            int idx2 = ~idx;
                            if (idx2 < availableDates.Count)
                            {
                                UpdateCurrentDate(availableDates[idx2]);
                                subscribe = true;
                            }
                            else if (idx2 == availableDates.Count)
                            {
                                UpdateCurrentDate(availableDates[idx2 - 1]);
                                subscribe = true;
                            }
                        }
                    }
                    // Rebuilds the selector list and selects the element for the current day; an
                    // empty availableDates leaves both untouched.
                    SelectedDate.Value = SelectorDateElement.Recalculate(AvaliableDates, availableDates, _currentDate);
                }

                if (subscribe)
                    _tallelioClient.SubscribeMacroCalendar(this, _currentDate);
            });
        }

        /// <summary>
        /// A change in visibility resubscribes only when no macro calendar subscription is active.
        /// </summary>
        public void OnMacroCalendarVisibleChanged(bool visible)
        {
            _isVisible = visible;
            if (_tallelioClient != null && !_tallelioClient.IsSubscribeMacroCalendar())
                SubscribeWhenVisibleDisconect(_isVisible);
        }

        private void _rsqlClient_StatusEventHandler(object sender, ProviderStatusEventArgs args)
        {
            // When the server becomes available, this resubscribes if the view is visible;
            // otherwise it only checks for a day roll-over or an empty list.
            if (args.Status == MainServerStatus.Available && !SubscribeWhenVisibleDisconect(_isVisible))
                CheckAndUpdateState();
        }

        private void _tallelioClient_StatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
        {
            if (args.NorsavanClientStatus == TallelioClientStatus.Synchronised
                && !SubscribeWhenVisibleDisconect(_isVisible))
                CheckAndUpdateState();
        }

        /// <summary>
        /// Under the lock, turns the waiting state on, switches the day and drops every shown item,
        /// then subscribes for the new day. Any exception is swallowed. Monitor locks are
        /// reentrant, so CheckAndUpdateState can call this while already holding the lock.
        /// </summary>
        internal void OnDateChange(DateTime date)
        {
            try
            {
                lock (_macroCalendarSynchronization)
                {
                    WaitingForItems.Value = true;
                    UpdateCurrentDate(date);
                    ClearCalendarList();
                }

                _tallelioClient.SubscribeMacroCalendar(this, _currentDate);
            }
            catch (Exception) { }
        }

        protected override void Update(float time)
        {
            base.Update(time);

            // Large batches therefore reach the list gradually, at most five records every half
            // second.
            _timeToUpdateList -= time;

            if (_timeToUpdateList <= 0)
            {
                _timeToUpdateList = 0.5f;
                ProcessCalendars();
            }
        }

        /// <summary>
        /// Subscribes only when the view is visible and the client can take requests. The result
        /// tells callers whether that happened, so they can skip their fallback check.
        /// </summary>
        private bool SubscribeWhenVisibleDisconect(bool visible)
        {
            if (visible && _tallelioClient != null && _rsqlClient != null && _tallelioClient.CanProcessRequest)
            {
                _tallelioClient.SubscribeMacroCalendar(this, _currentDate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Orders records by publish date ascending; on equal dates the higher NorsavanId comes
        /// first. For example, ids 4 and 7 with the same timestamp sort as 7, then 4.
        /// </summary>
        private void SortItemsToProcess() => _calendarsToProcess.Sort((left, right) =>
        {
            int compare = left.PublishDate.CompareTo(right.PublishDate);
            if (compare == 0)
            {
                if (left.NorsavanId < right.NorsavanId)
                    compare = 1;
                else if (left.NorsavanId > right.NorsavanId)
                    compare = -1;
            }

            return compare;
        });

        /// <summary>
        /// Returns true when an item was removed, added or updated; ProcessCalendars uses that to
        /// end the waiting state. An unknown status throws.
        /// </summary>
        private bool ProcessCalendar(MacroCalendar macroCalendar)
        {
            switch (macroCalendar.InfoStatus.Value)
            {
                case InfoStatus.InfoStatusValue.Delete:
                    // Removes the first item with the record's id and unhooks its expand handler.
                    return MacroCalendarItems.RemoveFirstIf(ci => ci.Id == macroCalendar.NorsavanId,
                        ci => ci.ExpandedHandler -= calendarItem_ExpandedHandler);

                case InfoStatus.InfoStatusValue.Add:
                case InfoStatus.InfoStatusValue.Rectify:
                    var item = MacroCalendarItems.Find(ci => ci.Id == macroCalendar.NorsavanId);
                    if (item != null)
                    {
                        item.Update(macroCalendar);
                        return true;
                    }
                    else if (_currentDate == macroCalendar.PublishDate.Date)
                    {
                        var newItem = new MacroCalendarItem(macroCalendar);
                        newItem.ExpandedHandler += calendarItem_ExpandedHandler;
                        MacroCalendarItems.Add(newItem);
                        return true;
                    }
                    return false;

                case InfoStatus.InfoStatusValue.Update:
                    // Update records only touch an item already shown and never add one.
                    return MacroCalendarItems.DoOnFirst(ci => ci.Id == macroCalendar.NorsavanId, ci => ci.Update(macroCalendar));

                default:
                    throw new InvalidOperationException("Nieznany typ kalendarza sesji: " + macroCalendar.InfoStatus.ToString());
            }
        }

        /// <summary>
        /// Keeps at most one item expanded. Expanding an item collapses the previous one and keeps
        /// the new one visible in the list for 0.5. Collapsing the tracked item clears the
        /// tracking, and the borders are refreshed either way.
        /// </summary>
        private void calendarItem_ExpandedHandler(object sender, ExpandedEvent args)
        {
            if (args.Expanded)
            {
                if (_expandedItem != null && _expandedItem != sender)
                    _expandedItem.IsExpanded.Value = false;

                _expandedItem = (MacroCalendarItem)sender;
                _list.LockVisible(_expandedItem, 0.5f);
            }
            else if (_expandedItem != null && _expandedItem == sender)
            {
                _expandedItem.IsExpanded.Value = false;
                _expandedItem = null;
            }
            UpdateItemBorders();
        }

        private void OnShowLoginPopupHandler(object sender, EventArgs e)
        {
            // Stops the subscription, then resets the day to today and empties the list on a
            // worker task under the lock.
            _tallelioClient.StopSubscribeMacroCalendar();
            Task.Factory.StartNew(() =>
            {
                lock (_macroCalendarSynchronization)
                {
                    UpdateCurrentDate(DateTime.Today);
                    ClearCalendarList();
                }
            });
        }

        private void ClearCalendarList()
        {
            // Each item's expand handler is unhooked before clearing, so removed items keep no
            // delegate pointing back at this controller.
            MacroCalendarItems.ForEach(mc => mc.ExpandedHandler -= calendarItem_ExpandedHandler);
            MacroCalendarItems.Clear();
        }

        /// <summary>
        /// Turns on the extended border for each expanded item and for the item just above it. For
        /// example, with item 2 expanded, items 1 and 2 get the border; item 0 has nothing above
        /// it.
        /// </summary>
        private void UpdateItemBorders()
        {
            for (int i = 0; i < MacroCalendarItems.Count; i++)
            {
                var calendarItem = MacroCalendarItems[i];
                if (calendarItem.IsExpanded.Value)
                {
                    if (i != 0)
                        MacroCalendarItems[i - 1].ShowExtendedItemBorder.Value = true;

                    calendarItem.ShowExtendedItemBorder.Value = true;
                }
                else
                    calendarItem.ShowExtendedItemBorder.Value = false;
            }
        }

        /// <summary>
        /// Takes up to five records from the front of the sorted queue, merges them and removes
        /// them. It then re-sorts the shown items by their own comparison and refreshes the
        /// borders. Any record that changed the list clears the waiting flag. Exceptions are
        /// swallowed.
        /// </summary>
        private void ProcessCalendars()
        {
            try
            {
                lock (_macroCalendarSynchronization)
                {
                    int calendarsCount = _calendarsToProcess.Count;
                    if (calendarsCount > 0)
                    {
                        var takeCount = Math.Min(5, calendarsCount);
                        foreach (var item in _calendarsToProcess.Take(takeCount))
                        {
                            if (ProcessCalendar(item))
                                WaitingForItems.Value = false;
                        }

                        _calendarsToProcess.RemoveRange(0, takeCount);
                        MacroCalendarItems.Sort((left, right) => left.CompareTo(right));
                        UpdateItemBorders();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// On a worker task: if the user was on today and the date has since moved on, the view
        /// switches to the new today. Otherwise an empty list shows the waiting state again.
        /// </summary>
        private void CheckAndUpdateState()
        {
            Task.Run(() =>
            {
                lock (_macroCalendarSynchronization)
                {
                    if (_isToday && _currentDate != DateTime.Today)
                        OnDateChange(DateTime.Today);
                    else if (MacroCalendarItems.Count == 0)
                        WaitingForItems.Value = true;
                }
            });
        }

        /// <summary>
        /// Static so that the static login handler can also reset the day.
        /// </summary>
        private static void UpdateCurrentDate(DateTime date)
        {
            _currentDate = date;
            _isToday = _currentDate.Date == DateTime.Today;
        }

        /// <summary>
        /// Registered while the view is removed, so a later instance starts on today after a login
        /// popup.
        /// </summary>
        private static void OnShowLoginPopupHandlerClearDates(object sender, EventArgs e) => UpdateCurrentDate(DateTime.Today);
    }
}

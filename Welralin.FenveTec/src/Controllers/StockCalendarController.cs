/*
 * Shows one day's stock calendar events. Calendars arrive through the ICalendarReceiver methods
 * and are only queued under _stockCalendarSynchronization. Update drains the queue every 0.5 of
 * elapsed time, applies adds, updates and deletes, then marks owned instruments and sorts the
 * list. A subscription for _currentDate is made when the view is visible and the Rsql provider
 * becomes Available or the client Synchronised. It is made again whenever the day changes, which
 * first clears both the queue and the list.
 */
using EvroMex;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.Enums;
using ElteVex.EventArguments;
using ElteVex.Provider;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using static Welralin.CommonUi.Views.UiHorizontalSelector;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// Stock-events calendar of one day, the twin of MacroCalendarController over the broker's
    /// stock calendar subscription.
    /// </summary>
    public class StockCalendarController : IconHeaderController, ICalendarReceiver<StockCalendar>
    {
        /// <summary>
        /// Static so the chosen day survives the controller being recreated.
        /// </summary>
        private static DateTime _currentDate = DateTime.Today;
        private readonly object _stockCalendarSynchronization = new object();
        private readonly ProviderBase _rsqlClient;
        private readonly TallelioClient _tallelioClient;
        /// <summary>
        /// Incoming calendars are queued here and applied by Update.
        /// </summary>
        private readonly List<StockCalendar> _calendarsToProcess = new List<StockCalendar>();
        private float _timeToUpdateList;
        private bool _isVisible;

        public readonly ItemsList<StockCalendarItem> StockCalendarItems = new ItemsList<StockCalendarItem>();
        public readonly bool ShowHeaders;

        public readonly SharedValue<ITitleElement> SelectedDate = new SharedValue<ITitleElement>();
        public readonly ItemsList<SelectorDateElement> AvaliableDates = new ItemsList<SelectorDateElement>();
        public readonly SharedString ShownDate = new SharedString();
        public readonly SharedValue<bool> WaitingForItems = new SharedValue<bool>(true);

        public StockCalendarController(bool showHeaders)
        {
            Title = AppDictionary.Instance[":StockCalendarTitle"];
            ShowHeaders = showHeaders;

            _rsqlClient = ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.Rsql);
            _tallelioClient = Services.Get<TallelioClient>();
            // Keeps the shown title in step with whichever element is selected, null included.
            SelectedDate.ValueChanged += (v) => ShownDate.StringValue = v?.Title;
        }

        public void OnViewAdded()
        {
            _rsqlClient.StatusEventHandler += RsqlClientStatusEventHandler;
            _tallelioClient.StatusChangedHandler += TallelioClientStatusChangedHandler;

            // Runs on every selection, but only a different day calls OnDateChange.
            // OnAvaliableDatesChange updates _currentDate before it sets SelectedDate, so its own
            // selection does not subscribe a second time.
            SelectedDate.ValueChanged += (v) =>
            {
                SelectorDateElement elem = v as SelectorDateElement;
                if (elem != null && elem.Date != _currentDate)
                    OnDateChange(elem.Date);
            };
        }

        /// <summary>
        /// A day picked from the available ones becomes the selected day, which shows it.
        /// </summary>
        public void OnSelectDate(SelectorDateElement date) => SelectedDate.Value = date;

        public void OnViewRemoved()
        {
            _rsqlClient.StatusEventHandler -= RsqlClientStatusEventHandler;
            _tallelioClient.StatusChangedHandler -= TallelioClientStatusChangedHandler;

            // Besides dropping the status handlers, removing the view ends the stock calendar
            // subscription.
            _tallelioClient.StopSubscribeStockCalendar();
        }

        /// <summary>
        /// The dates go through OnAvaliableDatesChange, while the calendars only join the queue for
        /// the next Update pass.
        /// </summary>
        public void OnSubscribe(List<DateTime> availableDates, List<StockCalendar> calendars)
        {
            OnAvaliableDatesChange(availableDates);

            lock (_stockCalendarSynchronization)
                _calendarsToProcess.AddRange(calendars);
        }

        public void OnCalendar(StockCalendar calendar)
        {
            lock (_stockCalendarSynchronization)
                _calendarsToProcess.Add(calendar);
        }

        public void OnAvaliableDatesChange(List<DateTime> availableDates)
        {
            UiTask.BeginInvoke(() =>
            {
                bool subscribe = false;
                // An empty list leaves both the day and the selection unchanged.
                if (availableDates.Count > 0)
                {
                    lock (_stockCalendarSynchronization)
                    {
                        // A day missing from the list moves to the next listed day, or to the last
                        // one when none follows.
                        int idx = availableDates.BinarySearch(_currentDate);
                        if (idx < 0)
                        {
                            _currentDate = availableDates[Math.Min(~idx, availableDates.Count - 1)];
                            subscribe = true;
                        }
                    }
                    SelectedDate.Value = SelectorDateElement.Recalculate(AvaliableDates, availableDates, _currentDate);
                }

                // Subscribes after the lock and the selection update, and only when the day moved.
                if (subscribe)
                    _tallelioClient.SubscribeStockCalendar(this, _currentDate);
            });
        }

        public void OnStockCalendarVisibleChanged(bool visible)
        {
            _isVisible = visible;
            // Visibility is always recorded, but a subscription is made only when none exists, and
            // hiding the view does not unsubscribe.
            if (_tallelioClient != null && !_tallelioClient.IsSubscribeStockCalendar())
                SubscribeWhenVisible();
        }

        /// <summary>
        /// Both reconnection paths resubscribe through SubscribeWhenVisible, so its conditions
        /// still apply.
        /// </summary>
        private void RsqlClientStatusEventHandler(object sender, ProviderStatusEventArgs args)
        {
            if (args.Status == MainServerStatus.Available)
                SubscribeWhenVisible();
        }

        private void TallelioClientStatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
        {
            if (args.NorsavanClientStatus == TallelioClientStatus.Synchronised)
                SubscribeWhenVisible();
        }

        internal void OnDateChange(DateTime date)
        {
            lock (_stockCalendarSynchronization)
            {
                // The waiting flag, the queue and the list are reset together under the lock, so
                // calendars queued before the change are never applied to the new day.
                WaitingForItems.Value = true;
                _currentDate = date;
                _calendarsToProcess.Clear();
                StockCalendarItems.Clear();
            }

            _tallelioClient.SubscribeStockCalendar(this, _currentDate);
        }

        protected override void Update(float time)
        {
            base.Update(time);

            _timeToUpdateList -= time;
            if (_timeToUpdateList <= 0)
            {
                // Rearming to 0.5 limits list work to one pass per 0.5 of elapsed time, however
                // often Update runs.
                _timeToUpdateList = 0.5f;
                ProcessCalendars();
            }
        }

        private void SubscribeWhenVisible()
        {
            // Visibility, both clients and CanProcessRequest must all hold; otherwise the
            // subscription waits for a status handler or a later visibility change.
            if (_isVisible && _tallelioClient != null && _rsqlClient != null && _tallelioClient.CanProcessRequest)
                _tallelioClient.SubscribeStockCalendar(this, _currentDate);
        }

        /// <summary>
        /// Returns true when the list changed.
        /// </summary>
        private bool ProcessCalendar(StockCalendar stockCalendar)
        {
            switch (stockCalendar.InfoStatus.Value)
            {
                // Delete and Update act only on an item already listed, and return whatever
                // RemoveFirstIf and DoOnFirst report.
                case InfoStatus.InfoStatusValue.Delete:
                    return StockCalendarItems.RemoveFirstIf(ci => ci.Id == stockCalendar.NorsavanId);

                case InfoStatus.InfoStatusValue.Update:
                    return StockCalendarItems.DoOnFirst(ci => ci.Id == stockCalendar.NorsavanId, ci => ci.Update(stockCalendar));

                // Any other status updates a listed item, or adds a new one only when its publish
                // day is the shown day. A calendar for another day is dropped and reported as no
                // change.
                default:
                    var item = StockCalendarItems.Find(ci => ci.Id == stockCalendar.NorsavanId);
                    if (item != null)
                        item.Update(stockCalendar);
                    else if (_currentDate == stockCalendar.PublishDate.Date)
                        StockCalendarItems.Add(new StockCalendarItem(stockCalendar));
                    else
                        return false;
                    return true;
            }
        }

        private void ProcessCalendars()
        {
            lock (_stockCalendarSynchronization)
            {
                if (_calendarsToProcess.Count == 0)
                    return;

                foreach (var calendar in _calendarsToProcess)
                {
                    // WaitingForItems clears only when some calendar changed the list, so a batch
                    // that holds only other days' calendars keeps the waiting state.
                    if (ProcessCalendar(calendar))
                        WaitingForItems.Value = false;
                }
                _calendarsToProcess.Clear();

                // Own instruments are marked; the list is ordered by company name.
                List<Symbol> mySymbols = new List<Symbol>();
                // Without an AppBehavior service the symbol list stays empty, so every item is
                // handed an empty list.
                Services.Get<AppBehavior>()?.GetMyInstruments(false, mySymbols);
                StockCalendarItems.ForEach(ci => ci.UpdateOwned(mySymbols));
                StockCalendarItems.Sort((left, right) => string.Compare(left.SymbolLongName.StringValue, right.SymbolLongName.StringValue, StringComparison.CurrentCulture));
            }
        }
    }
}

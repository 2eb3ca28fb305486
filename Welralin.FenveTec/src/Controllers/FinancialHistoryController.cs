/*
 * Shows the active account's financial history as a paged list, together with a per-currency
 * summary and a "more" or "wait" row at the end. The filter's date range, operation type and
 * currency make up a FinancialHistoryRequest that goes to TallelioClient. The reply comes back
 * through _request_FinancialHistoryHandler, which moves onto the UI thread, merges the new rows
 * and rebuilds the summary from every loaded row. Only one request is live at a time:
 * StopProcessingHistory flags the old request and unhooks its handler before a new one is built,
 * so a late reply cannot touch the list. Showing the view, changing the account or accepting the
 * filter starts a fresh load, while ShowMore pages onward from the rows already held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.DataObjects;
using ElteVex.EnumTools;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using ValueType = Welralin.CommonUi.DataObjects.Currency.ValueType;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// Items holds data rows first, then the "more" or "wait" marker and the summary at the end.
    /// Every reply removes these markers before merging and adds them back afterwards.
    /// </summary>
    public class FinancialHistoryController : UiController
    {
        private int DefaultRowNumberOnPage
        {
            get { return 30; }
        }

        private int MaxRowNumberOnPage
        {
            get { return 300; }
        }

        /// <summary>
        /// Stays null when no load is in progress. Every new request is built, hooked up and sent
        /// together, and StopProcessingHistory clears it again.
        /// </summary>
        private FinancialHistoryRequest _request;
        /// <summary>
        /// Account changes reload the history only while this flag is set. ViewDisplayChanged keeps
        /// it up to date.
        /// </summary>
        private bool _isVisible;

        private readonly FinancialHistorySummary _summary = new FinancialHistorySummary();
        private readonly FinancialHistoryMoreButton _moreButton = new FinancialHistoryMoreButton();
        private readonly FinancialHistoryWaitButton _waitButton = new FinancialHistoryWaitButton();

        public SharedValue<bool> FiltersExpanded = new SharedValue<bool>();
        public readonly SharedValue<bool> ShowLoading = new SharedValue<bool>();
        public readonly SharedValue<bool> NoFinancialHistory = new SharedValue<bool>();
        public readonly ItemsList<FinancialHistoryDataBase> Items = new ItemsList<FinancialHistoryDataBase>();

        private FinancialHistoryFilter FinancialFilter { get; }

        public FilterViewModelBase FilterViewModelBinding => FinancialFilter;

        public FinancialHistoryController()
        {
            // Starts with a filter covering the last seven days, from today minus 7 up to today.
            FinancialFilter = new FinancialHistoryFilter(this,
                DateTime.Today.AddDays(-7), DateTime.Today);

            RegisterElementsInParent = false;
        }

        /// <summary>
        /// Every subscription made here is undone in OnViewDetached, so the two methods must stay
        /// in step.
        /// </summary>
        protected override void OnViewAttached()
        {
            (Parent as WalletController)?.AddDetachController(this);

            View.ViewDisplayChanged += ViewDisplayChanged;
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged += OnAccountChanged;
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountSet += OnActiveAccountSet;
            Services.Get<TallelioClient>().StatusChangedHandler += TallelioClientStatusChangedHandler;

            // tylko do powrotu z dokumentu
            (Parent as WalletController).Content.FinancialHistoryController = this;
        }

        public override void OnViewDetached()
        {
            // Stops the request first, so a reply that arrives during teardown finds no handler
            // attached.
            StopProcessingHistory();

            View.ViewDisplayChanged -= ViewDisplayChanged;
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged -= OnAccountChanged;
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountSet -= OnActiveAccountSet;
            Services.Get<TallelioClient>().StatusChangedHandler -= TallelioClientStatusChangedHandler;

            (Parent as WalletController).Content.FinancialHistoryController = null;
        }

        /// <summary>
        /// Clears the rows and the summary before reloading. Because the list is then empty,
        /// OrderNewHistory asks for the default page size.
        /// </summary>
        public void OnAcceptFilter()
        {
            Items.Clear();
            _summary.CurrencyItems.Clear();
            OrderNewHistory();

            UpdateNoFinancialHistoryLabelVisibility();
        }

        public void OnClearFilter()
        {
            Items.Clear();
            NoFinancialHistory.Value = false;
        }

        /// <summary>
        /// Swaps the "more" row for the "wait" row in the same position, then asks for the next
        /// page.
        /// </summary>
        public void ShowMore()
        {
            // sprawdz, czy jest przycisk MORE jak tak to zamiania go na KOLO
            int index = Items.IndexOf(_moreButton);
            if (index > -1)
            {
                Items.RemoveAt(index);
                Items.Insert(index, _waitButton);
            }            

            if (_request != null)
            {
                // A page size other than the default means the last load was a catch-up request
                // sized to the rows already shown. Paging then switches back to 30-row pages, and
                // the page index is worked out from the loaded count.
                if (_request.NorsavanPageRowNumber != DefaultRowNumberOnPage)
                {
                    _request.NorsavanPageRowNumber = DefaultRowNumberOnPage;
                    int numberOfElements = GetHistElementCount();
                    // Page numbers start at 0. With 60 rows loaded this gives page 2. With 45 rows
                    // it gives 45 / 30 = 1, so the page is asked for again and the merge skips the
                    // rows already shown.
                    _request.NorsavanPageNumber = numberOfElements/DefaultRowNumberOnPage;
                }
                else
                {
                    // With 30-row pages already in use, the next page is simply the following
                    // index.
                    _request.NorsavanPageNumber++;
                }

                Services.Get<TallelioClient>().OrderFinancialHistory(_request);
            }
            else
            {
                // With no request alive, for example after it was stopped, paging starts again
                // from page 0. This happens only when a filter is set.
                if (FinancialFilter.IsAnyFilter)
                {
                    _request = GetNewHistoryRequest();
                    _request.NorsavanPageNumber = 0;
                    _request.NorsavanPageRowNumber = DefaultRowNumberOnPage;

                    _request.FinancialHistoryHandler += _request_FinancialHistoryHandler;
                    Services.Get<TallelioClient>().OrderFinancialHistory(_request);
                }
            }
        }

        private void OnAccountChanged()
        {
            // Rows from the previous account are dropped even when the view is hidden. A reload
            // happens only when the view is visible.
            Items.Clear();

            if (_isVisible)
            {
                OrderNewHistory();
            }
        }

        private void OnActiveAccountSet()
        {
            FinancialFilter.UpdateCurrencyVisible();
        }

        private void TallelioClientStatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
        {
            // Both disconnecting and disconnected empty the list, so no data is left on screen
            // after the connection goes.
            if (args.NorsavanClientStatus == TallelioClientStatus.Disconnected ||
                args.NorsavanClientStatus == TallelioClientStatus.Disconnecting)
            {
                Items.Clear();
            }
        }

        private void ViewDisplayChanged(bool visible)
        {
            _isVisible = visible;
            if(visible)
            {
                FinancialFilter.ShowIfNeed();
                // The clear comes after the order on purpose. OrderNewHistory first sizes the
                // request from the rows still shown, and only then is the list emptied, so the
                // reply can refill it in one page.
                if(OrderNewHistory())
                {
                    Items.Clear();
                }
            }
            else
            {
                StopProcessingHistory();
            }
        }

        /// <summary>
        /// Returns true only when a request was actually sent. Nothing is sent while the login
        /// screen is open or when no filter is set.
        /// </summary>
        private bool OrderNewHistory()
        {
            if (MainController.Current.IsOpenedLoginScreen.Value)
            {
                return false;
            }

            StopProcessingHistory();
            if (FinancialFilter.IsAnyFilter)
            {
                ShowLoading.Value = true;

                int numberOfElements = GetHistElementCount();

                _request = GetNewHistoryRequest();
                _request.NorsavanPageNumber = 0;
                // The page size matches the number of data rows already loaded, capped at 300, or
                // is 30 when the list is empty. For example, 45 loaded rows ask for 45, 500 rows
                // ask for 300, and 0 rows ask for 30.
                _request.NorsavanPageRowNumber = numberOfElements > 0 ? 
                    (numberOfElements > MaxRowNumberOnPage? MaxRowNumberOnPage : numberOfElements) : DefaultRowNumberOnPage;

                _request.FinancialHistoryHandler += _request_FinancialHistoryHandler;
                Services.Get<TallelioClient>().OrderFinancialHistory(_request);

                return true;
            }

            return false;
        }

        private FinancialHistoryRequest GetNewHistoryRequest()
        {
            return new FinancialHistoryRequest
            {
                AccountNumber = SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber,
                StartDate = FinancialFilter.FilterDateFrom,
                EndDate = FinancialFilter.FilterDateTo,
                OperationType = FinancialFilter.FilterOperations,
                QuoteCurrency = FinancialFilter.FilterCurrency
            };
        }

        /// <summary>
        /// Counts only the data rows: the summary, "more" and "wait" markers are each taken off if
        /// present. For example, 32 items holding the summary and "more" give 30.
        /// </summary>
        private int GetHistElementCount()
        {
            int numberOfElements = Items.Count;

            if (numberOfElements > 0)
            {
                if (Items.Contains(_summary))
                {
                    numberOfElements -= 1;
                }

                if (Items.Contains(_moreButton))
                {
                    numberOfElements -= 1;
                }

                if (Items.Contains(_waitButton))
                {
                    numberOfElements -= 1;
                }
            }

            return numberOfElements;
        }

        private void StopProcessingHistory()
        {
            if (_request != null)
            {
                // Setting StopProcess flags the request as abandoned, and unhooking the handler
                // stops any reply that still arrives from reaching this controller.
                _request.StopProcess = true;
                _request.FinancialHistoryHandler -= _request_FinancialHistoryHandler;
                _request = null;
            }

            ShowLoading.Value = false;
        }

        private void _request_FinancialHistoryHandler(object sender, FinancialHistoryEventArgs args)
        {
            // The reply may arrive off the UI thread, so all list changes are queued onto it.
            UiTask.BeginInvoke(() =>
            {
                try
                {
                    // na nowo liste
                    Items.Remove(_summary);
                    Items.Remove(_moreButton);
                    Items.Remove(_waitButton);

                    if (args.IsValid)
                    {
                       MergeFinancialHistoryItems(args.FinancialHistory);
                    }

                    ShowLoading.Value = false;

                    // The summary is rebuilt from every loaded row, not added to, so it has to be
                    // cleared first.
                    ClearSummaryValues();
                    UpdateSummaryAndMoreButton(args.ReceiveAllOrders);

                    UpdateNoFinancialHistoryLabelVisibility();
                }
                catch (Exception)
                {
                    ShowLoading.Value = false;
                }
            });
        }

        private void MergeFinancialHistoryItems(List<FinancialHistoryResponse> responseItems)
        {
            // On a non-empty list, the response is matched against the last row shown. The new
            // rows are the ones after its match. When there is no match, FindIndex returns -1, so
            // startIndex is 0 and all response rows are appended. For example, a repeated page of
            // 30 whose row 14 matches appends rows 15 to 29.
            if (Items.Count > 0)
            {
                FinancialHistoryData lastElement = (FinancialHistoryData)Items.Last();
                // Rows are merged only when the response's last date is not later than the last
                // row shown.
                if (responseItems.Last().OperationDate <= lastElement.Data.OperationDate)
                {
                    int itemIndexOf = responseItems.FindIndex(x =>
                    {
                        return x.IsSameData(lastElement.Data);
                    });

                    int startIndex = itemIndexOf + 1;
                    if (startIndex < responseItems.Count)
                    {
                        for (int p = startIndex; p < responseItems.Count; p++)
                        {
                            Items.Add(new FinancialHistoryData(responseItems[p]));
                        }
                    }
                }
            }
            else
            {
                foreach (FinancialHistoryResponse item in responseItems)
                {
                    Items.Add(new FinancialHistoryData(item));
                }
            }
        }

        private void ClearSummaryValues()
        {
            _summary.CurrencyItems.Clear();
        }

        /// <summary>
        /// Mozna uzyc tylko po zlaczeniu wszystkich danych
        /// </summary>
        private void UpdateSummaryAndMoreButton(bool receiveAllOrders)
        {
            // Runs before the markers are added back, because the loop in UpdateSummaryValues
            // casts every item to FinancialHistoryData.
            UpdateSummaryValues();

            if (Items.Count > 0)
            {
                if (!receiveAllOrders && !Items.Contains(_moreButton))
                {
                    Items.Add(_moreButton);
                }

                if (!Items.Contains(_summary))
                {
                    Items.Add(_summary);
                }
            }
        }

        private void UpdateSummaryValues()
        {
            // tylko dodanie
            for (int p = 0; p < Items.Count; p++)
            {
                FinancialHistoryData item = (FinancialHistoryData)Items[p];
                // A missing operation value counts as 0.
                UpdateCurrencySummary(item.Data.OperationValue ?? 0.0, item.Data.QuoteCurrency);
            }
            _summary.UpdateCurrencyStrings();
            _summary.SortItems();
        }

        /// <summary>
        /// Positive values go to plus and all others go to minus, and every value goes into
        /// balance. For example, +100 and -40 give plus 100, minus -40 and balance 60.
        /// </summary>
        private void UpdateCurrencySummary(double value, Currency currency)
        {
            if (!_summary.ContainsCurrency(currency))
            {
                _summary.CurrencyItems.Add(new FinancialHistoryCurrencySummary(currency));
            }

            FinancialHistoryCurrencySummary currencySummaryItem = _summary.GetCurrencySummaryItem(currency);
            if (currencySummaryItem != null)
            {
                currencySummaryItem.balance += value;
                if (value > 0)
                {
                    currencySummaryItem.plus += value;
                }
                else
                {
                    currencySummaryItem.minus += value;
                }
            }
        }

        private void UpdateNoFinancialHistoryLabelVisibility()
        {
            NoFinancialHistory.Value = (Items.Count == 0);
        }

        #region History Item structures
        /// <summary>
        /// Common base that lets data rows, the summary and the marker rows share one ItemsList.
        /// </summary>
        public abstract class FinancialHistoryDataBase
        {
        }

        public class FinancialHistoryCurrencySummary
        {
            public Currency CurrencyType = new Currency(ValueType.ISOCode999);

            public readonly SharedString Currency = new SharedString("");
            public readonly SharedString Plus = new SharedString("0.00");
            public readonly SharedString Minus = new SharedString("0.00");
            public readonly SharedString Balance = new SharedString("0.00");
            /// <summary>
            /// These raw totals are turned into the shared strings only by UpdateCurrencyStrings,
            /// so the shown text stays stale until that is called.
            /// </summary>
            public double plus;
            public double minus;
            public double balance;

            public FinancialHistoryCurrencySummary(Currency currency)
            {
                CurrencyType = currency;
                Currency.StringValue = currency.ToString();
            }
        }

        public class FinancialHistorySummary : FinancialHistoryDataBase
        {
            public readonly ItemsList<FinancialHistoryCurrencySummary> CurrencyItems =
                new ItemsList<FinancialHistoryCurrencySummary>();

            public bool ContainsCurrency(Currency currency)
            {
                for (int p = 0; p < CurrencyItems.Count; p++)
                {
                    if (CurrencyItems[p].CurrencyType.Equals(currency))
                        return true;
                }

                return false;
            }

            public FinancialHistoryCurrencySummary GetCurrencySummaryItem(Currency currency)
            {
                for (int p = 0; p < CurrencyItems.Count; p++)
                {
                    if (CurrencyItems[p].CurrencyType.Equals(currency))
                        return CurrencyItems[p];
                }

                return null;
            }

            /// <summary>
            /// Formats every total with two decimal places.
            /// </summary>
            public void UpdateCurrencyStrings()
            {
                for (int p = 0; p < CurrencyItems.Count; p++)
                {
                    CurrencyItems[p].Plus.StringValue = NumberFormatter.FormatNumberWithSpaces(CurrencyItems[p].plus, 2);
                    CurrencyItems[p].Minus.StringValue = NumberFormatter.FormatNumberWithSpaces(CurrencyItems[p].minus, 2);
                    CurrencyItems[p].Balance.StringValue = NumberFormatter.FormatNumberWithSpaces(CurrencyItems[p].balance, 2);
                }
            }

            public void SortItems()
            {
                if (CurrencyItems.Count == 0)
                {
                    return;
                }

                // Comparison by subtraction of order keys. The four listed currencies get negative
                // keys and come first in that order, and all others follow by their enum value.
                CurrencyItems.Sort((x, y) =>
                {
                    return GetCurrencyOrder(x.CurrencyType.Value) - GetCurrencyOrder(y.CurrencyType.Value);
                });
            }

            private static int GetCurrencyOrder(ValueType currency)
            {
                switch (currency)
                {
                    case ValueType.ISOCode985:  // PLN
                        return -4;
                    case ValueType.ISOCode840:  // USD
                        return -3;
                    case ValueType.ISOCode978:  // EUR
                        return -2;
                    case ValueType.ISOCode826:  // GBP
                        return -1;
                    default:
                        return (int)currency;
                }
            }
        }

        /// <summary>
        /// Marker row with no data. Items holds at most one instance, and it is swapped for the
        /// wait marker while a page loads.
        /// </summary>
        public class FinancialHistoryMoreButton : FinancialHistoryDataBase
        {
        }

        public class FinancialHistoryWaitButton : FinancialHistoryDataBase
        {
        }

        public class FinancialHistoryData : FinancialHistoryDataBase
        {
            public readonly string Date;
            public readonly string Value;
            public readonly string Desc;
            public readonly string Currency;
            public readonly FinancialHistoryResponse Data;

            public FinancialHistoryData(FinancialHistoryResponse data)
            {
                Data = data;
                // OperationDate.Value requires the response to carry a date.
                Date = DateTimeHelper.FormatShortDate(data.OperationDate.Value, false);
                Value = NumberFormatter.FormatNumberWithSpaces(data.OperationValue ?? 0.0, 2);
                Desc = data.NorsavanOperationDescription;
                Currency = data.QuoteCurrency.ValueDesc.ToLower();
                if (!string.IsNullOrWhiteSpace(data.NorsavanOperationDetails))
                {
                    // Operation details, when present and not blank, go on a second line of the
                    // description.
                    Desc += string.Format("\n{0}", data.NorsavanOperationDetails);
                }
            }
        }
        #endregion
    }
}

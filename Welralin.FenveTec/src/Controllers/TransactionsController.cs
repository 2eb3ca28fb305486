using System.Linq;
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.DataObjects;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using ElteVex;
using ElteVex.Containers;
using static ElteVex.Containers.LatestTransactions;
using ElteVex.Enums;
using ElteVex.Interfaces;
using ElteVex.Provider;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Currency = Welralin.CommonUi.DataObjects.Currency;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// Controller of transaction list view
    /// </summary>
    public class TransactionsController : UiController, IDataReceiver
    {
        #region variables

        private const int _requestNumberToGet = 30;
        private readonly TallelioClient _tallelioClient = CommonUi.Services.Get<TallelioClient>();

        private readonly object _transLock = new object();

        private readonly TaskQueue _taskQueue = new TaskQueue();
        private readonly OrdersPropertiesContainer _properties = new OrdersPropertiesContainer();

        private readonly TransactionMoreButtonItem _transMoreButton = new TransactionMoreButtonItem();
        private readonly TransactionSummaryItem _transSummItem = new TransactionSummaryItem();
        private readonly TransactionsComparer _transComparer = new TransactionsComparer();

        private readonly List<TransactionItemBase> _transactionsItems = new List<TransactionItemBase>();

        private List<OrderExecutionReport> _addTransactions = new List<OrderExecutionReport>();

        private TransHistoryRequest _transRequest;

        private int _archiveOrdersPage;
        private float _refreshTime;

        private bool _archiveAllGet;
        private bool _summaryIsVisible;
        private bool _showLongName;

        /// <summary>
        /// Orders executions by transaction time and then by execution id, in ascending order. Only
        /// executions that share both values compare as equal, and equal executions are treated as
        /// duplicates.
        /// </summary>
        private class TransactionsComparer : IComparer<OrderExecutionReport>
        {
            public int Compare(OrderExecutionReport first, OrderExecutionReport second)
            {
                if (first.TransactTime < second.TransactTime)
                {
                    return -1;
                }
                else if (first.TransactTime == second.TransactTime)
                {
                    if (first.TrarnsExecutionId < second.TrarnsExecutionId)
                    {
                        return -1;
                    }
                    else
                    {
                        return first.TrarnsExecutionId == second.TrarnsExecutionId ? 0 : 1;
                    }
                }
                else
                {
                    return 1;
                }
            }
        }

        #endregion
        #region properties

        /// <summary>
        /// Transaction filter diplaying in OrderTransFilterView
        /// </summary>
        public TransactionFilter TransFilter
        {
            get;
        }

        /// <summary>
        /// Valuation Currency diplaying in ValuationCurrencyPopupView 
        /// </summary>
        public ValuationCurrencyType ValuationCurrency
        {
            get;
            private set;
        }

        /// <summary>
        /// List of transactions diplaying in TransactionsListView
        /// </summary>
        public ItemsList<TransactionItemBase> TransactionsVisibleItems
        {
            get;
        } = new ItemsList<TransactionItemBase>();

        /// <summary>
        /// Object of binding to <see cref="OrdTransFilterView"/>
        /// </summary>
        public object FilterViewModelBinding
        {
            get
            {
                return TransFilter;
            }
        }

        #endregion
        #region Controller implementation

        public TransactionsController()
        {
            TransFilter = new TransactionFilter(this);
        }
        /// <summary>
        /// On view attached.
        /// </summary>
        protected override void OnViewAttached()
        {
            // Subscriptions are only made when the parent is an OrdersController. OnViewDetached
            // removes them under the same check.
            if (Parent is OrdersController controller)
            {
                controller.AddDetachController(this);
                controller.OnAttachTransaction(this);
                ValuationCurrency = controller.ValuationCurrencyTransactions.Value;
                controller.ValuationCurrencyTransactions.ValueChanged += OnValuationCurrencyChanged;

                SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged += HandleChangeAccount;
                SingletonSettings<CommonSettings>.Instance.LongNamesChanged += OnCommonSettingsLongNamesChanged;

                _tallelioClient.StatusChangedHandler += OnTallelioStatusChangedHandler;
                _tallelioClient.TransExecutionHandler += OnTallelioClientTransExecutionHandler;
                ProvidersManager.Instance.ProviderReceivedSymbols += OnProviderReceivedSymbols;

                lock (_transLock)
                {
                    _showLongName = SingletonSettings<CommonSettings>.Instance.LongNames;
                }
                // If the client is not ready yet, the first request is sent from the status
                // handler once it reports Ready.
                if (_tallelioClient.Status == TallelioClientStatus.Ready)
                {
                    RequestArchiveTransactions();
                }
            }
        }
        /// <summary>
        /// On view detached.
        /// </summary>
        public override void OnViewDetached()
        {
            if (Parent is OrdersController controller)
            {
                controller.ValuationCurrencyTransactions.ValueChanged -= OnValuationCurrencyChanged;

                SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged -= HandleChangeAccount;
                SingletonSettings<CommonSettings>.Instance.LongNamesChanged -= OnCommonSettingsLongNamesChanged;

                _tallelioClient.StatusChangedHandler -= OnTallelioStatusChangedHandler;
                _tallelioClient.TransExecutionHandler -= OnTallelioClientTransExecutionHandler;
                ProvidersManager.Instance.ProviderReceivedSymbols -= OnProviderReceivedSymbols;

                StopProcessArchive();

                lock (_transLock)
                {
                    ClearData();
                }
            }
        }

        #endregion Controller implementation
        #region public

        /// <summary>
        /// Update more transactions by TransHistoryRequest.
        /// </summary>
        public void ShowMore()
        {
            // A next page is only requested after the current one has answered. This ignores taps
            // while a request is in flight, and also when no request exists.
            if (_transRequest?.StopProcess == true)
            {
                RequestNextTransactions();
            }
        }

        /// <summary>
        /// Change to archive orders and show all transaction for order.
        /// </summary>
        /// <param name="order">Order to show transactions.</param>
        public void ShowMoreOrderTransaction(Order order)
        {
            lock (_transLock)
            {
                ClearData();
                // The data is cleared before the order filter is set, so that the list only holds
                // that order's transactions.
                TransFilter.SetRequestFilter(order.SecondaryOrderId);
            }

            RequestTransaction(order.NormetorOrderId);
        }

        /// <summary>
        /// Update display transactions.
        /// </summary>
        /// <param name="isRequestFilter">Flag param that mean transaction filter was changed and needed 
        /// reload transaction from server.</param>
        public void UpdateFilter(bool isRequestFilter)
        {
            // The list is narrowed to one order while the request carries an OrderId. A plain
            // filter change then reloads the whole account history instead of filtering the rows
            // already loaded.
            if (_transRequest?.OrderId != null && !string.IsNullOrEmpty(_transRequest.OrderId.ToString()) &&
                !isRequestFilter)
            {
                lock (_transLock)
                {
                    ClearData();
                }
                RequestArchiveTransactions();
            }
            else
            {
                _taskQueue.Enqueue(() =>
                {
                    lock (_transLock)
                    {
                        TransactionsVisibleItems.Clear();
                        TransactionsVisibleItems.SetItems(_transactionsItems.Where(transItem => transItem.IsFilterValid(TransFilter)));

                        UpdateSummaryVisible();
                        UpdateSummaryData();

                        // The summary row is appended last and only when at least one transaction
                        // passed the filter.
                        if (_summaryIsVisible && TransactionsVisibleItems.Count > 0)
                        {
                            TransactionsVisibleItems.Add(_transSummItem);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Get list of available order number from transaction item list.
        /// </summary>
        /// <returns>List of available order number.</returns>
        public List<string> GetAvailableOrders()
        {
            lock (_transLock)
            {
                return _transactionsItems.Where(item => !string.IsNullOrEmpty(item.OrderNumber)).Select(x => x.OrderNumber).ToHashSet().ToList();
            }
        }

        /// <summary>
        /// Get list of available symbols from transaction item list.
        /// </summary>
        /// <returns>List of available symbols.</returns>
        public List<Symbol> GetAvailableSymbols()
        {
            lock (_transLock)
            {
                return _transactionsItems.Where(item => item.Symbol != null).Select(x => x.Symbol).ToHashSet().ToList();
            }
        }

        /// <summary>
        /// Get list of available settlement currencies from transaction item list.
        /// </summary>
        /// <returns>List of available settlement currencies.</returns>
        public List<Currency> GetAvailableSettCurrencies()
        {
            lock (_transLock)
            {
                return _transactionsItems.Where(item => item.Order != null && item.Order.SettlementCurrency != null && item.Order.SettlementCurrency.IsValid).Select(x => x.Order.SettlementCurrency).ToHashSet().ToList();
            }
        }

        /// <summary>
        /// Get list of available markets from transaction item list.
        /// </summary>
        /// <returns>List of available markets.</returns>
        public List<ElteVex.Market> GetAvailableMarkets()
        {
            lock (_transLock)
            {
                return _transactionsItems.Where(item => item.Order != null && item.Order.Market != null).Select(x => x.Order.Market).ToHashSet().ToList();
            }
        }

        /// <summary>
        /// Get list of available quote currencies from transaction item list.
        /// </summary>
        /// <returns>List of available quote currencies.</returns>
        public List<Currency> GetAvailableQuoteCurrencies()
        {
            lock (_transLock)
            {
                return _transactionsItems.Where(item => item.Order != null && item.Order.QuoteCurrency != null && item.Order.QuoteCurrency.IsValid).Select(x => x.Order.QuoteCurrency).ToHashSet().ToList();
            }
        }

        #endregion
        #region IDataReceiver implementation

        /// <summary>
        /// Callback from providers executed then trading session has been changed.
        /// </summary>
        /// <param name="date">Date from provider</param>
        public void OnSessionChanged(DateTime date) { }

        /// <summary>
        /// Callback from provider, executed every time when price reference level or volume has been changed.
        /// </summary>
        /// <param name="record">Record update object</param>
        public void OnRecord(ref Record record) { }

        /// <summary>
        /// Callback from provider, executed every time when everage price/volume/turnover/opening and closing price 
        /// have been changed. 
        /// Cannot have double N record, closing and opening price, Cannot have with turnover and volume.
        /// </summary>
        /// <param name="currentState">Current state object</param>
        public void OnCurrentState(ref CurrentState currentState) { }

        /// <summary>
        /// Callback from provider, executed to block/deblock objects container.
        /// This object container contains 1 item (L1 or L2) the same as subscription params.
        /// Whereone container contains L1 data, two container contains L2 data.
        /// </summary>
        /// <param name="offersLines">Object container</param>
        public void OnOffersLine(ref OffersLines offersLines) { }

        /// <summary>
        /// Callback from provider. Executed if history has been sent.
        /// </summary>
        /// <param name="synchronization">Synchronization param - not used</param>
        public void OnSynchroniaztion(Synchronization synchronization) { }

        /// <summary>
        /// Callback from provider. Executed to send synchronization step status. Not used - IS CONNECT
        /// </summary>
        /// <param name="step">Step enumerator id (Empty, Is connect, Error, Market, Trading state)</param>
        public void OnSynchronizationStep(int step) { }

        /// <summary>
        /// Callback from provider. Executed to send latest transaction. Executed once after history transactions, 
        /// newer transaction are sent to IDataReceiver.OnRecord summary order book item.
        /// </summary>
        /// <param name="transactions">Last transaction array to empty summary order book item</param>
        public void OnLastTransaction(LastTransaction[] transactions) { }

        /// <summary>
        /// Callback from DukasCopyProvider. Executed to send history transactions and candle data.
        /// </summary>
        /// <param name="history">Object container contains all history transaction, open and close prices, max and min prices and turnover and quantity.</param>
        public void OnHistory(History history) { }

        /// <summary>
        /// Callback from DukasCopyProvider. Executed to send operation data.
        /// </summary>
        /// <param name="historyOperations">Object container contains operation details.</param>
        public void OnDataOperations(ElteVex.DataOperations.DataOperations historyOperations) { }

        /// <summary>
        /// Callback from provider. Executed once after CurrentState, History or Record
        /// </summary>
        /// <param name="symbolData">Original information about symbol.</param>
        /// <param name="symbolProperties">Additional informtaion about symbol.</param>
        public void OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties)
        {
            // Runs off the provider callback thread. Items and the summary that match this symbol
            // are updated under the lock.
            Task.Run(() =>
            {
                lock (_transLock)
                {
                    _properties.InsertSymbolProperties(symbolData, symbolProperties);

                    for (int i = 0; i < _transactionsItems.Count; i++)
                    {
                        var transItem = _transactionsItems[i];
                        if (transItem.Symbol != null && transItem.Symbol.Equals(symbolData))
                        {
                            transItem.UpdateSymbol(symbolData, symbolProperties, ValuationCurrency);
                        }
                    }

                    if (_transSummItem.Symbol != null && _transSummItem.Symbol.Equals(symbolData))
                    {
                        _transSummItem.UpdateSymbol(symbolData, symbolProperties, ValuationCurrency);
                    }
                }
            });
        }
        #endregion
        #region protected

        /// <summary>
        /// Update some values if view is displayed.
        /// </summary>
        /// <param name="time">Delta in sec of time from last call to function.</param>
        protected override void Update(float time)
        {
            base.Update(time);

            _refreshTime -= time;
            // The visible list is rebuilt at most about once a second, and only while the view is
            // shown. Pending executions wait in _addTransactions until then.
            if (_refreshTime <= 0.0f && View.IsViewDisplayed)
            {
                FillItemList();
                _refreshTime = 1.0f;
            }
        }

        #endregion
        #region private

        /// <summary>
        /// Event delegate in <see cref="CommonSettings.LongNamesChanged"/>. Update long name in transaction items.
        /// </summary>
        private void OnCommonSettingsLongNamesChanged()
        {
            _taskQueue.Enqueue(() =>
            {
                lock (_transLock)
                {
                    _showLongName = SingletonSettings<CommonSettings>.Instance.LongNames;
                    for (int i = 0; i < _transactionsItems.Count; i++)
                    {
                        var transaction = _transactionsItems[i];
                        // Only items whose market passes IsFromGpw react to the long name setting.
                        if (transaction.Order != null && SymbolsTools.IsFromGpw(transaction.Order.Market))
                        {
                            transaction.UpdateShowLongName(_showLongName);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Event delegate in <see cref="ProvidersManager"/>. Update symbol in transaction items.
        /// </summary>
        private void OnProviderReceivedSymbols(ProviderBase provider)
        {
            _taskQueue.Enqueue(() =>
            {
                lock (_transLock)
                {
                    for (int i = 0; i < _transactionsItems.Count; i++)
                    {
                        TransactionItemBase transaction = _transactionsItems[i];
                        if (transaction.Order != null && transaction.Order.Market != null &&
                            provider.IsProvidedMarket(transaction.Order.Market))
                        {
                            // The symbol is looked up again by ISIN and market for every item on a
                            // market this provider serves.
                            Symbol symbol = provider.FindSymbolByIsinMarket(transaction.Order.Isin, transaction.Order.Market);
                            transaction.UpdateSymbol(symbol, GetPropertiesOrSubscribeSymbol(symbol), ValuationCurrency);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Event delegate in <see cref="TallelioClient"/>.
        /// </summary>
        private void OnTallelioStatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
        {
            if (args.NorsavanClientStatus == TallelioClientStatus.Ready)
            {
                HandleChangeAccount();
            }
        }

        /// <summary>
        /// Clear data and sent transaction request again.
        /// </summary>
        private void HandleChangeAccount()
        {
            StopProcessArchive();
            lock (_transLock)
            {
                ClearData();
                TransFilter.UpdateMultiCurrencyAccountVisible();
            }
            RequestArchiveTransactions();
        }

        /// <summary>
        /// Clear all data.
        /// </summary>
        private void ClearData()
        {
            // Ends the market data subscriptions made for the cleared items, so that their symbol
            // properties are requested again on reload.
            UnsubscribeSymbols();

            TransactionsVisibleItems.Clear();

            _transactionsItems.Clear();
            _addTransactions.Clear();

            _archiveOrdersPage = 0;
            // With no history loaded, paging counts as finished so that no more entry is shown
            // until a reply says pages remain.
            _archiveAllGet = true;
            _summaryIsVisible = false;
        }

        /// <summary>
        /// Clear process from previous running transaction task.
        /// </summary>
        /// <returns>TransHistoryRequest that was running.</returns>
        private TransHistoryRequest StopProcessArchive()
        {
            // Stops and detaches the running request so that a late reply cannot fill the list.
            // The old request is returned so its OrderId and dates can be carried into the next
            // page.
            lock (_transLock)
            {
                if (_transRequest != null)
                {
                    _transRequest.StopProcess = true;
                    _transRequest.TransHistoryHandler -= OnTransactionHistoryHandler;

                    TransHistoryRequest oldRequest = _transRequest;
                    _transRequest = null;
                    return oldRequest;
                }
            }
            return null;
        }

        /// <summary>
        /// Init and send new request.
        /// </summary>
        private void RequestArchiveTransactions()
        {
            StopProcessArchive();

            lock (_transLock)
            {
                _transRequest = new TransHistoryRequest(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber, _archiveOrdersPage) { NorsavanPageRowNumber = _requestNumberToGet };
                _transRequest.TransHistoryHandler += OnTransactionHistoryHandler;
                CommonUi.Services.Get<TallelioClient>().SendTransHistoryRequest(_transRequest);
            }
        }

        /// <summary>
        /// Init and send new request for transactions from one order.
        /// </summary>
        /// <param name="orderId">Order to search transactions.</param>
        private void RequestTransaction(NormetorOrderId orderId)
        {
            StopProcessArchive();

            lock (_transLock)
            {
                _transRequest = new TransHistoryRequest(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber, _archiveOrdersPage)
                {
                    OrderId = orderId,
                    NorsavanPageRowNumber = _requestNumberToGet
                };
                _transRequest.TransHistoryHandler += OnTransactionHistoryHandler;
                CommonUi.Services.Get<TallelioClient>().SendTransHistoryRequest(_transRequest);
            }
        }

        /// <summary>
        /// Init and send next request for more transaction that couldn't send in result of one TransHistoryRequest.
        /// </summary>
        private void RequestNextTransactions()
        {
            // Only continues when a request existed, so ShowMore after detach or account change
            // does nothing.
            TransHistoryRequest oldRequest = StopProcessArchive();
            if (oldRequest != null)
            {
                lock (_transLock)
                {
                    _transRequest = new TransHistoryRequest(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber, _archiveOrdersPage)
                    {
                        OrderId = oldRequest.OrderId,
                        StartDate = oldRequest.StartDate,
                        EndDate = oldRequest.EndDate,
                        NorsavanPageRowNumber = _requestNumberToGet
                    };
                    _transRequest.TransHistoryHandler += OnTransactionHistoryHandler;
                    CommonUi.Services.Get<TallelioClient>().SendTransHistoryRequest(_transRequest);
                }
            }
        }

        /// <summary>
        /// Event delegate in <see cref="TallelioClient"/>.
        /// </summary>
        private void OnTallelioClientTransExecutionHandler(object sender, OrderExecutionReport report)
        {
            // Executions for other accounts are ignored. Matching ones are queued and shown on the
            // next refresh.
            if (report.AccountNumber == SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
            {
                _taskQueue.Enqueue(() =>
                {
                    lock (_transLock)
                    {
                        // The list is kept sorted with the same comparer, which BinarySearch
                        // needs. A negative result means the report is not there yet, so repeated
                        // reports of the same execution are ignored.
                        var foundIndex = _addTransactions.BinarySearch(report, _transComparer);
                        if (foundIndex < 0 || foundIndex >= _addTransactions.Count)
                        {
                            _addTransactions.Add(report);
                            // The list is sorted again after the Add because BinarySearch on the
                            // next call needs ascending order.
                            _addTransactions.Sort(_transComparer);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Update valuation currency <see cref="SharedValue{T}"/>.
        /// </summary>
        /// <param name="newValue">New valuation currency.</param>
        private void OnValuationCurrencyChanged(ValuationCurrencyType newValue)
        {
            _taskQueue.Enqueue(() =>
            {
                lock (_transLock)
                {
                    ValuationCurrency = newValue;
                    foreach (TransactionItemBase transactionItem in _transactionsItems)
                    {
                        transactionItem.UpdateValuationCurrency(ValuationCurrency);
                    }

                    UpdateSummaryVisible();
                    UpdateSummaryData();
                }
            });
        }

        /// <summary>
        /// Fill <see cref="TransactionsVisibleItems"/> from <see cref="_addTransactions"/> if is not empty or check <see cref="_archiveAllGet"/>
        /// to add or remove more button data.
        /// </summary>
        private void FillItemList()
        {
            lock (_transLock)
            {
                // Pending executions are merged first. The more entry and summary row are only
                // adjusted when there is nothing to merge.
                if (_addTransactions.Count > 0)
                {
                    FillTransactions();
                }
                else
                {
                    bool hadMoreBtn = TransactionsVisibleItems.Contains(_transMoreButton);
                    bool hadSummary = TransactionsVisibleItems.Contains(_transSummItem);

                    if (_archiveAllGet && hadMoreBtn)
                    {
                        TransactionsVisibleItems.Remove(_transMoreButton);
                    }
                    else if (!_archiveAllGet && !hadMoreBtn)
                    {
                        TransactionsVisibleItems.Add(_transMoreButton);
                    }

                    // The summary is shown only when it is enabled and the list already has at
                    // least one entry.
                    bool summaryIsVisible = _summaryIsVisible && TransactionsVisibleItems.Count > 0;

                    if (!summaryIsVisible && hadSummary)
                    {
                        TransactionsVisibleItems.Remove(_transSummItem);
                    }
                    else if (summaryIsVisible && !hadSummary)
                    {
                        TransactionsVisibleItems.Add(_transSummItem);
                    }
                }
            }
        }

        /// <summary>
        /// Fill <see cref="TransactionsVisibleItems"/> from <see cref="_addTransactions"/> and check <see cref="_archiveAllGet"/>
        /// to add or remove more button data.
        /// </summary>
        private void FillTransactions()
        {
            // The more entry and summary row are taken off before the new rows are inserted or
            // appended, so that they end up after the transactions. They are added back at the end
            // of this method.
            TransactionsVisibleItems.Remove(_transMoreButton);
            TransactionsVisibleItems.Remove(_transSummItem);

            if (_transactionsItems.Count == 0)
            {
                // The pending list is sorted ascending by time and then execution id, so reversing
                // it gives the newest-first order that the rest of this class relies on.
                _transactionsItems.AddRange(_addTransactions.AsEnumerable().Reverse().Select(
                    x => CreateTransactionItem(x)));

                TransactionsVisibleItems.Clear();
                TransactionsVisibleItems.SetItems(
                    _transactionsItems.Where(trans => trans.IsFilterValid(TransFilter)));

                _addTransactions.Clear();
            }
            else
            {
                TransactionItemBase firstTrans = _transactionsItems.First();
                // Items are kept newest first, so an execution ranks after the first item (newer
                // than it) only if it belongs at the top. For example, with items spanning 10:05
                // back to 10:00, a 10:07 execution is prepended, a 09:58 one is appended, and one
                // at 10:02 matches neither and is dropped.
                var firstChecked = _addTransactions.Where(x => _transComparer.Compare(x, firstTrans.Order) == 1).ToList();

                TransactionItemBase lastTrans = _transactionsItems.Last();
                // Reversed so that the ascending executions older than the last item are appended
                // newest first, keeping the list in descending order. Executions that sort equal
                // to the first or last item match neither test and are not added again.
                var lastChecked = _addTransactions.Where(x => _transComparer.Compare(x, lastTrans.Order) == -1).Reverse().ToList();

                _addTransactions.Clear();

                if (firstChecked.Count > 0)
                {
                    // The executions arrive in ascending order and each is inserted at index 0, so
                    // the newest ends up first.
                    foreach (var report in firstChecked)
                    {
                        TransactionItem newTransaction = CreateTransactionItem(report);
                        _transactionsItems.Insert(0, newTransaction);

                        if (newTransaction.IsFilterValid(TransFilter))
                        {
                            TransactionsVisibleItems.Insert(0, newTransaction);
                        }
                    }
                }
                if (lastChecked.Count > 0)
                {
                    foreach (var report in lastChecked)
                    {
                        TransactionItem newTransaction = CreateTransactionItem(report);
                        _transactionsItems.Add(newTransaction);

                        if (newTransaction.IsFilterValid(TransFilter))
                        {
                            TransactionsVisibleItems.Add(newTransaction);
                        }
                    }
                }
            }

            UpdateSummaryVisible();

            if (!_archiveAllGet)
            {
                TransactionsVisibleItems.Add(_transMoreButton);
            }

            if (_summaryIsVisible && TransactionsVisibleItems.Count > 0)
            {
                UpdateSummaryData();
                TransactionsVisibleItems.Add(_transSummItem);
            }
        }

        /// <summary>
        /// Event delegate from tallelio archive transaction.
        /// </summary>
        /// <param name="sender">TransHistoryRequest that was called.</param>
        /// <param name="args">TransHistoryEventArgs that contain all transaction for account.</param>
        private void OnTransactionHistoryHandler(object sender, TransHistoryEventArgs args)
        {
            _taskQueue.Enqueue(() =>
            {
                lock (_transLock)
                {
                    if (!ReferenceEquals(sender, _transRequest))
                    {
                        return;
                    }

                    if (args.IsValid && args.Transactions.Count > 0)
                    {
                        // When no page is pending, the received list is adopted as it is. It is
                        // sorted just below, before any BinarySearch runs on it.
                        if (_addTransactions.Count == 0)
                        {
                            _addTransactions = args.Transactions;
                        }
                        else
                        {
                            // The pending list is already sorted at this point, so the binary
                            // search can drop rows that a live execution report already delivered.
                            var checkedTransactions = args.Transactions.Where(trans =>
                            {
                                var foundIndex = _addTransactions.BinarySearch(trans, _transComparer);
                                return foundIndex < 0 ||
                                       foundIndex >= _addTransactions.Count;
                            }).ToList();

                            _addTransactions.AddRange(checkedTransactions);
                        }

                        _addTransactions.Sort(_transComparer);

                        // The page counter only moves when rows arrive, so ShowMore asks for the
                        // page after the last one received.
                        _archiveOrdersPage++;

                        // The more entry stays visible only while the server reports that pages
                        // remain. An invalid or empty reply always ends paging.
                        _archiveAllGet = args.ReceiveAllOrders;
                    }
                    else
                    {
                        _archiveAllGet = true;
                    }

                    // Each request delivers one page. Setting StopProcess here is what lets
                    // ShowMore go on to request the next page.
                    if (_transRequest != null)
                    {
                        _transRequest.StopProcess = true;
                        _transRequest.TransHistoryHandler -= OnTransactionHistoryHandler;
                    }
                }
            });
        }

        /// <summary>
        /// Update summary item.
        /// </summary>
        private void UpdateSummaryData()
        {
            Symbol symbolForSummary = null;
            // Every visible item adds itself into the summary. The first visible item's symbol
            // serves as the summary symbol.
            TransactionsVisibleItems.ForEach(item =>
            {
                if (symbolForSummary == null)
                {
                    symbolForSummary = item.Symbol;
                }
                item.UpdateSummaryData(_transSummItem);
            });

            // When the list is empty the symbol stays null, and no properties are looked up or
            // subscribed for it.
            _transSummItem.UpdateSymbol(symbolForSummary, GetPropertiesOrSubscribeSymbol(symbolForSummary), ValuationCurrency);
            _transSummItem.UpdateValues();
        }

        /// <summary>
        /// Update summary visible.
        /// </summary>
        private void UpdateSummaryVisible()
        {
            if (TransactionsVisibleItems.Count > 0)
            {
                // && binds tighter than ||. So any order filter shows the summary, while a symbol
                // filter shows it only when all valuation currencies match.
                _summaryIsVisible = !string.IsNullOrEmpty(TransFilter.FilterOrder) || TransFilter.FilterSymbol != null && AllVisibleTransactionHaveSameValuationCurrency();
            }
            else
            {
                _summaryIsVisible = false;
            }
        }

        /// <summary>
        /// Check if all visible transactions are using the same Valuation Currency.
        /// </summary>
        private bool AllVisibleTransactionHaveSameValuationCurrency()
        {
            Currency previousCurrency = null;
            int index = 0;

            // Items with no valuation currency are skipped. If none has one, the method returns
            // false.
            for (; index < TransactionsVisibleItems.Count; index++)
            {
                TransactionItemBase visibleTransaction = TransactionsVisibleItems[index];
                if (visibleTransaction.CurrentValuationCurrency != null)
                {
                    previousCurrency = visibleTransaction.CurrentValuationCurrency;
                    break;
                }
            }

            if (previousCurrency != null)
            {
                // Scanning continues from the first item that has a currency. Items without a
                // currency do not break the match.
                for (; index < TransactionsVisibleItems.Count; index++)
                {
                    TransactionItemBase visibleTransaction = TransactionsVisibleItems[index];
                    if (visibleTransaction.CurrentValuationCurrency != null && !previousCurrency.Equals(visibleTransaction.CurrentValuationCurrency))
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Unsubscribe symbols from their providers.
        /// </summary>
        private void UnsubscribeSymbols()
        {
            _properties.Clear(symbol =>
            {
                ProvidersManager.Instance.Get(symbol.ProviderCode).StopSubscribeSymbol(new UnSubscribeParams
                {
                    DataReceiver = this,
                    Symbol = symbol,
                });
            });
        }

        /// <summary>
        /// Method to get <see cref="SymbolProperties"/> if they can add <see cref="FilterOrdersItem"/> to
        /// list and if not subscribe the symbol to get <see cref="SymbolProperties"/> async.
        /// </summary>
        /// <param name="symbol">Symbol to search in list properties.</param>
        /// <returns>Founded <see cref="SymbolProperties"/> or null.</returns>
        private SymbolProperties GetPropertiesOrSubscribeSymbol(Symbol symbol)
        {
            if (symbol != null)
            {
                // Returns properties already received. Otherwise the symbol is registered and
                // subscribed for current state data, and the properties arrive later in
                // OnSymbolProperties.
                return _properties.RegisterSymbol(symbol, subscribedSymbol =>
                {
                    ProvidersManager.Instance.Get(subscribedSymbol.ProviderCode).SubscribeSymbol(new SubscribeParams
                    {
                        DataReceiver = this,
                        SubscribeDataTypeAndInterval = SubscribeType.CurrentState,
                        Symbol = subscribedSymbol
                    });
                });
            }

            return null;
        }

        /// <summary>
        /// Find <see cref="Symbol"/> by <see cref="OrderExecutionReport"/> and create <see cref="TransactionItem"/>.
        /// </summary>
        /// <param name="report">Report to get Isin and Market.</param>
        /// <returns>Created <see cref="TransactionItem"/>.</returns>
        private TransactionItem CreateTransactionItem(OrderExecutionReport report)
        {
            Symbol symbol = ProvidersManager.Instance.GetByMarket(report.Market)?.FindSymbolByIsinMarket(report.Isin, report.Market);
            return new TransactionItem(symbol, GetPropertiesOrSubscribeSymbol(symbol), report, ValuationCurrency, _showLongName);
        }

        #endregion
    }
}

/*
 * Keeps two unfiltered lists of order rows, active and archive, built from the trading client's
 * order lists plus paged history replies. It copies the rows that pass the committed filter into
 * two bound lists the view shows. Update calls FillOrders about once per refresh interval, which
 * syncs the unfiltered lists with the client and then has MergSortAndFilterVisibleData rebuild and
 * sort the visible lists. List, paging and request state is read and changed under _ordersLock,
 * since client callbacks, provider callbacks, background history work and UI actions all reach it.
 * Subscriptions are made on attach and removed on detach only when the parent is an
 * OrdersController, and history paging starts only once the client reports Started.
 */
using System.Collections.Generic;
using System.Linq;
using EvroMex;
using EvroMex.Accounts;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.DataObject;
using Welralin.FenveTec.DataObjects;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using ElteVex;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.Enums;
using ElteVex.Interfaces;
using ElteVex.Provider;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Sitana.Framework;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// Order rows call back here through IOrderActivityChangedProcessor when their activity changes
    /// or they need symbol data. As IDataReceiver it gets provider updates, of which only
    /// OnSymbolProperties does any work.
    /// </summary>
    public class OrdersReviewController : UiController, OrderItem.IOrderActivityChangedProcessor, IDataReceiver
    {
        public readonly SharedValue<int> SelectedTab = new SharedValue<int>();
        public readonly SharedValue<bool> IsFilterExpaned = new SharedValue<bool>();
        public readonly SharedValue<bool> HasMulticurrencyAccount = new SharedValue<bool>();
        /// <summary>
        /// Bound visible lists, rebuilt from the unfiltered lists. Besides real orders they may
        /// hold the show-all or show-more button item.
        /// </summary>
        public readonly ItemsList<OrderItem> ActiveOrders = new ItemsList<OrderItem>();
        public readonly ItemsList<OrderItem> ArchiveOrders = new ItemsList<OrderItem>();
        /// <summary>
        /// Holds both the edited and the committed filter state: AcceptFilter commits edits with
        /// PushFilter, and closing the panel without accepting discards them with PopFilter.
        /// </summary>
        public readonly OrderFilter OrderReviewFilter = new OrderFilter();
        public readonly SharedString FilterDescription = new SharedString();
        /// <summary>
        /// Recomputed by UpdateMarketEnabled from HasMulticurrencyAccount and whether a symbol
        /// filter is active.
        /// </summary>
        public readonly SharedValue<bool> SymbolRelatedFilterEnabled = new SharedValue<bool>();

        /// <summary>
        /// Guards the unfiltered and visible lists, the history list, the paging counters and the
        /// request reference.
        /// </summary>
        private readonly object _ordersLock = new object();
        /// <summary>
        /// Tracks which symbols have property subscriptions. The callbacks given to RegisterSymbol,
        /// UnregisterSymbol and Clear start or stop the provider subscription when the container
        /// invokes them.
        /// </summary>
        private readonly OrdersPropertiesContainer _properties = new OrdersPropertiesContainer();
        /// <summary>
        /// Button rows with no Order. The show-all item sits in the active list while more active
        /// orders can be listed, and the show-more item sits in the archive list until history
        /// paging ends.
        /// </summary>
        private readonly OrderItemShowAllButton _showAllButton = new OrderItemShowAllButton();
        private readonly OrderItemMoreButton _showMoreButton = new OrderItemMoreButton();
        private readonly List<OrderItem> _activeOrdersUnfiltered = new List<OrderItem>();
        private readonly List<OrderItem> _archiveOrdersUnfiltered = new List<OrderItem>();
        /// <summary>
        /// Orders received from history pages, excluding ones the client already holds in its
        /// archive list. It is cleared on account change.
        /// </summary>
        private readonly List<Order> _orderHistoryList = new List<Order>();
        private readonly TallelioClient _tallelioClient = Services.Get<TallelioClient>();

        /// <summary>
        /// Rows requested per history page.
        /// </summary>
        private const int _requestNumberToGet = 30;
        /// <summary>
        /// Next history page to request. It starts at 0, grows by one per non-empty valid reply and
        /// returns to 0 on account change.
        /// </summary>
        private int _archiveOrdersPage = 0;
        /// <summary>
        /// Set once a reply reports that all orders were received, or when a reply is invalid or
        /// empty. While set, the show-more item is kept out of both archive lists.
        /// </summary>
        private bool _archiveAllGet = false;
        /// <summary>
        /// Mirrors whether the parent's valuation currency is Quote. It is passed to UpdateValues
        /// and UpdateCurrencyValue.
        /// </summary>
        private bool _quoteCurrencyEnabled = false;
        /// <summary>
        /// The history request in flight, or null when there is none. TallelioStatusChangedHandler
        /// reloads only when this is null.
        /// </summary>
        private OrderHistory _orderHistoryRequest;
        /// <summary>
        /// While false, active orders are requested with the flag argument true. ShowAll sets it,
        /// and nothing in this class sets it back.
        /// </summary>
        private bool _activeAll = false;
        /// <summary>
        /// Set by AcceptFilter and ClearFilter. The next MergSortAndFilterVisibleData then rebuilds
        /// both visible lists whatever its recreateData argument is.
        /// </summary>
        private bool _refreshFilter = false;
        /// <summary>
        /// Countdown lowered by each Update's elapsed time and set to 1 after a refresh. It starts
        /// at 0, so the first displayed Update refreshes at once.
        /// </summary>
        private float _refreshTime = 0;

        public OrdersReviewController()
            : base()
        {
            // Starts the filter from its default state before any view binds to it.
            OrderReviewFilter.ResetFilter();
        }

        /// <summary>
        /// Moves the row into the unfiltered list that matches IsActive and out of the other. The
        /// Contains checks keep a row from appearing twice when it is reported again. Example: an
        /// active row that turns inactive is appended to the archive list and removed from the
        /// active one. Both visible lists are then rebuilt with recreateData true.
        /// </summary>
        void OrderItem.IOrderActivityChangedProcessor.OrderActivityChanged(OrderItem item)
        {
            lock (_ordersLock)
            {
                if (item.IsActive.Value)
                {
                    if (!_activeOrdersUnfiltered.Contains(item))
                    {
                        _activeOrdersUnfiltered.Add(item);
                    }

                    if (_archiveOrdersUnfiltered.Contains(item))
                    {
                        _archiveOrdersUnfiltered.Remove(item);
                    }
                }

                if (!item.IsActive.Value)
                {
                    if (!_archiveOrdersUnfiltered.Contains(item))
                    {
                        _archiveOrdersUnfiltered.Add(item);
                    }

                    if (_activeOrdersUnfiltered.Contains(item))
                    {
                        _activeOrdersUnfiltered.Remove(item);
                    }
                }

                MergSortAndFilterVisibleData(true);
            }
        }

        /// <summary>
        /// If the container already holds properties for the symbol, the row gets them at once.
        /// Otherwise they arrive later through OnSymbolProperties once the provider subscription
        /// made in the callback reports them.
        /// </summary>
        void OrderItem.IOrderActivityChangedProcessor.OrderSymbolSubscribe(OrderItem item)
        {
            lock (_ordersLock)
            {
                Symbol symbol = item.Symbol;

                SymbolProperties symbolProperties = _properties.RegisterSymbol(symbol, subscribedSymbol =>
                {
                    ProvidersManager.Instance.Get(subscribedSymbol.ProviderCode).SubscribeSymbol(new SubscribeParams()
                    {
                        DataReceiver = this,
                        SubscribeDataTypeAndInterval = SubscribeType.SymbolProperties,
                        Symbol = subscribedSymbol
                    });

                });

                if (symbolProperties != null)
                {
                    item.UpdateSymbolProperties(symbolProperties);
                }
            }
        }

        /// <summary>
        /// Mirror of OrderSymbolSubscribe: the container runs the callback, which stops the
        /// provider subscription made with this controller as receiver.
        /// </summary>
        void OrderItem.IOrderActivityChangedProcessor.OrderSymbolUnsubscribe(OrderItem item)
        {
            lock (_ordersLock)
            {
                Symbol symbol = item.Symbol;

                _properties.UnregisterSymbol(symbol, subscribedSymbol =>
                {
                    ProvidersManager.Instance.Get(subscribedSymbol.ProviderCode).StopSubscribeSymbol(new UnSubscribeParams()
                    {
                        DataReceiver = this,
                        Symbol = subscribedSymbol
                    });
                });
            }
        }

        /// <summary>
        /// Forwards to the parent. Nothing happens when the parent is not an OrdersController.
        /// </summary>
        void OrderItem.IOrderActivityChangedProcessor.OrderMoreTransaction(OrderItem item)
        {
            (Parent as OrdersController)?.OnOrderMoreTransaction(item);
        }

        /// <summary>
        /// Every subscription made here is removed in OnViewDetached under the same parent check,
        /// so the handlers stay balanced.
        /// </summary>
        protected override void OnViewAttached()
        {
            OrdersController parent = Parent as OrdersController;
            if (parent != null)
            {
                parent.AddDetachController(this);

                NorsavanSettings.Instance.ActiveAccountChanged += HandleChangeAccount;
                _tallelioClient.StatusChangedHandler += TallelioStatusChangedHandler;
                _tallelioClient.TransExecutionHandler += OnTallelioTransExecutionHandler;

                Welralin.CommonUi.CommonSettings.Instance.LongNamesChanged += OnCommonSettingsLongNamesChanged;
                ProvidersManager.Instance.ProviderReceivedSymbols += OnProviderReceivedSymbols;

                parent.ValuationCurrencyReview.ValueChanged += OnValuationCurrencyChanged;

                // Both handlers ignore their argument and just recompute
                // SymbolRelatedFilterEnabled.
                HasMulticurrencyAccount.ValueChanged += UpdateMarketEnabled;
                OrderReviewFilter.FilterSymbolActive.ValueChanged += UpdateMarketEnabled;

                // Read once here because OnValuationCurrencyChanged only reports later changes.
                _quoteCurrencyEnabled = parent.ValuationCurrencyReview.Value == DataObjects.ValuationCurrencyType.Quote;

                // True when any broker account matches IsMulticurrencyAccount. It is set after
                // UpdateMarketEnabled is attached, so a ValueChanged raised by this assignment
                // reaches it.
                HasMulticurrencyAccount.Value = Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccount(account => account.IsMulticurrencyAccount) != null;

                // History can only be requested once the client has started. Otherwise
                // TallelioStatusChangedHandler starts loading when the status changes.
                if (_tallelioClient.Status == TallelioClientStatus.Started)
                {
                    RequestArchiveOrders();
                }
            }
        }

        /// <summary>
        /// The history request is stopped before symbols are released, so a late reply finds
        /// _orderHistoryRequest null and is dropped.
        /// </summary>
        public override void OnViewDetached()
        {
            OrdersController parent = Parent as OrdersController;
            if (parent != null)
            {
                NorsavanSettings.Instance.ActiveAccountChanged -= HandleChangeAccount;
                _tallelioClient.StatusChangedHandler -= TallelioStatusChangedHandler;
                _tallelioClient.TransExecutionHandler -= OnTallelioTransExecutionHandler;

                Welralin.CommonUi.CommonSettings.Instance.LongNamesChanged -= OnCommonSettingsLongNamesChanged;
                ProvidersManager.Instance.ProviderReceivedSymbols -= OnProviderReceivedSymbols;

                parent.ValuationCurrencyReview.ValueChanged -= OnValuationCurrencyChanged;

                HasMulticurrencyAccount.ValueChanged -= UpdateMarketEnabled;
                OrderReviewFilter.FilterSymbolActive.ValueChanged -= UpdateMarketEnabled;

                StopProcessArchive();

                lock (_ordersLock)
                {
                    // Releases every registered symbol, with the callback stopping each provider
                    // subscription.
                    _properties.Clear(subscribedSymbol =>
                    {
                        ProvidersManager.Instance.Get(subscribedSymbol.ProviderCode).StopSubscribeSymbol(new UnSubscribeParams()
                        {
                            DataReceiver = this,
                            Symbol = subscribedSymbol
                        });
                    });
                }
            }
        }

        /// <summary>
        /// The picked id is cast to OrderSide.SideValue. OnDirection only edits the filter, and
        /// visible lists change after AcceptFilter sets _refreshFilter.
        /// </summary>
        public void ChangeDirectionFilter(UiView sender)
        {
            ChooseOption.ShowPopup(NorsavanDataHelper.PopupOrderSideItems, sender,
            (id) =>
            {
                lock (_ordersLock)
                {
                    OrderReviewFilter.OnDirection((OrderSide.SideValue)id);
                }
            });
        }

        public void ChangeSymbolFilter(UiView sender)
        {
            // Capacity is only a size hint for the set, and duplicate symbols across both lists
            // collapse into one entry.
            HashSet<Symbol> symbols = new HashSet<Symbol>(_activeOrdersUnfiltered.Count + _archiveOrdersUnfiltered.Count);

            lock (_ordersLock)
            {
                _activeOrdersUnfiltered.ForEach(item =>
                {
                    if (item.Symbol != null)
                    {
                        symbols.Add(item.Symbol);
                    }
                });

                _archiveOrdersUnfiltered.ForEach(item =>
                {
                    if (item.Symbol != null)
                    {
                        symbols.Add(item.Symbol);
                    }
                });
            }

            // Picking a symbol also narrows the market to that symbol's market, and clearing
            // resets both to null.
            ChooseAssetControllerFilter.Show(Welralin.CommonUi.Views.UiDispositionAndContent.Side.Right,
                (symbol) =>
                {
                    lock (_ordersLock)
                    {
                        OrderReviewFilter.OnSymbol(symbol);
                        OrderReviewFilter.OnMarket(symbol.Market);
                    }
                },
                () =>
                {
                    lock (_ordersLock)
                    {
                        OrderReviewFilter.OnSymbol(null);
                        OrderReviewFilter.OnMarket(null);
                    }
                },
                symbols
            );
        }

        /// <summary>
        /// Offers each distinct market of the listed orders. Rows with no Symbol are skipped.
        /// </summary>
        public void ChangeMarketFilter(UiView sender)
        {
            System.Collections.Generic.HashSet<Market> markets = new System.Collections.Generic.HashSet<Market>();

            lock (_ordersLock)
            {
                _activeOrdersUnfiltered.ForEach((item) =>
                {
                    if (item.Symbol != null)
                    {
                        markets.Add(item.Symbol.Market);
                    }
                }
                );

                _archiveOrdersUnfiltered.ForEach((item) =>
                {
                    if (item.Symbol != null)
                    {
                        markets.Add(item.Symbol.Market);
                    }
                }
                );
            }

            // The first entry has a null id, so choosing it passes null to OnMarket and removes
            // the market condition. Example: markets B and A give the entries Any, A, B.
            System.Collections.Generic.List<ChoosePopupController.Item> filterMarkets = new System.Collections.Generic.List<ChoosePopupController.Item>()
            {
                new ChoosePopupController.DefaultItem(null, AppDictionary.Instance[":OrdersContentFilterAnyF"])
            };

            foreach (Market imarket in markets.OrderBy(market => market.ShortName))
            {
                filterMarkets.Add(new ChoosePopupController.DefaultItem(imarket, imarket.ShortName));
            }

            ChooseOption.ShowPopup(filterMarkets, sender, (id) =>
            {
                lock (_ordersLock)
                {
                    OrderReviewFilter.OnMarket(id);
                }
            });
        }

        /// <summary>
        /// Offers distinct settlement currencies of rows that have an Order, sorted by ValueDesc,
        /// through the shared popup with the settlement flag set.
        /// </summary>
        public void ChangeSettlementCurrencyFilter(UiView sender)
        {
            System.Collections.Generic.HashSet<Welralin.CommonUi.DataObjects.Currency> currrencies = new System.Collections.Generic.HashSet<Welralin.CommonUi.DataObjects.Currency>();

            lock (_ordersLock)
            {
                _activeOrdersUnfiltered.ForEach((item) =>
                {
                    if (item.Order != null)
                    {
                        currrencies.Add(item.Order.SettlementCurrency);
                    }
                }
                );

                _archiveOrdersUnfiltered.ForEach((item) =>
                {
                    if (item.Order != null)
                    {
                        currrencies.Add(item.Order.SettlementCurrency);
                    }
                }
                );
            }

            ChangeCurrencyFilter(sender, true, currrencies.OrderBy(currency => currency.ValueDesc));
        }

        /// <summary>
        /// Same as ChangeSettlementCurrencyFilter, but it collects quote currencies and passes
        /// false so the pick goes to the quote filter.
        /// </summary>
        public void ChangeQuoteCurrencyFilter(UiView sender)
        {
            System.Collections.Generic.HashSet<Welralin.CommonUi.DataObjects.Currency> currrencies = new System.Collections.Generic.HashSet<Welralin.CommonUi.DataObjects.Currency>();

            lock (_ordersLock)
            {
                _activeOrdersUnfiltered.ForEach((item) =>
                {
                    if (item.Order != null)
                    {
                        currrencies.Add(item.Order.QuoteCurrency);
                    }
                }
                );

                _archiveOrdersUnfiltered.ForEach((item) =>
                {
                    if (item.Order != null)
                    {
                        currrencies.Add(item.Order.QuoteCurrency);
                    }
                }
                );
            }

            ChangeCurrencyFilter(sender, false, currrencies.OrderBy(currency => currency.ValueDesc));
        }

        /// <summary>
        /// Pushes the current long-name setting to every row in both unfiltered lists. Visible
        /// lists hold the same row objects, so they change with them.
        /// </summary>
        private void OnCommonSettingsLongNamesChanged()
        {
            bool isSymbolLongName = Welralin.CommonUi.CommonSettings.Instance.LongNames;

            lock (_ordersLock)
            {
                _activeOrdersUnfiltered.ForEach((item) =>
                {
                    item.UpdateShowSymbolLongName(isSymbolLongName);
                }
                );

                _archiveOrdersUnfiltered.ForEach((item) =>
                {
                    item.UpdateShowSymbolLongName(isSymbolLongName);
                }
                );
            }
        }

        /// <summary>
        /// Gives rows whose symbol was not yet resolved another chance each time a provider
        /// delivers its symbols.
        /// </summary>
        private void OnProviderReceivedSymbols(ProviderBase provider)
        {
            bool isSymbolLongName = Welralin.CommonUi.CommonSettings.Instance.LongNames;

            lock (_ordersLock)
            {
                _activeOrdersUnfiltered.ForEach((item) =>
                {
                    item.UpdateSymbolIfNotInitialized(isSymbolLongName, provider);
                }
                );

                _archiveOrdersUnfiltered.ForEach((item) =>
                {
                    item.UpdateSymbolIfNotInitialized(isSymbolLongName, provider);
                }
                );
            }
        }

        /// <summary>
        /// Builds the Any entry, with null id, followed by the currencies in the order given. The
        /// settlementCurrency flag chooses which filter field receives the pick.
        /// </summary>
        private void ChangeCurrencyFilter(UiView sender, bool settlementCurrency, IEnumerable<Welralin.CommonUi.DataObjects.Currency> currencyNames)
        {
            List<ChoosePopupController.Item> filterCurrencies = new List<ChoosePopupController.Item>()
            {
                new ChoosePopupController.DefaultItem(null, AppDictionary.Instance[":OrdersContentFilterAnyF"])
            };

            foreach (Welralin.CommonUi.DataObjects.Currency icurrency in currencyNames)
            {
                filterCurrencies.Add(new ChoosePopupController.DefaultItem(icurrency, icurrency.ValueDesc));
            }

            ChooseOption.ShowPopup(filterCurrencies, sender, (id) =>
            {
                lock (_ordersLock)
                {
                    if (settlementCurrency)
                    {
                        OrderReviewFilter.OnSettlementCurrency(id);
                    }
                    else
                    {
                        OrderReviewFilter.OnQuoteCurrency(id);
                    }
                }
            });
        }

        private void UpdateFilterDescription()
        {
            FilterDescription.Clear();
            // The helper formats the filter's own list of active conditions into the caption.
            FilterDescription.StringValue = NorsavanDataHelper.FormatCaptionFilter(OrderReviewFilter.GetFilterDescriptionList());
        }

        /// <summary>
        /// Refreshes at once instead of waiting for the next Update tick.
        /// </summary>
        public void ShowAll()
        {
            _activeAll = true;
            FillOrders();
        }

        public void ShowMore()
        {
            // Requests page _archiveOrdersPage, which already points past the last non-empty page
            // received.
            RequestArchiveOrders();
        }

        public void AcceptFilter()
        {
            lock (_ordersLock)
            {
                // An unmodified filter leaves the panel open and changes nothing.
                if (OrderReviewFilter.IsFilterModified)
                {
                    OrderReviewFilter.ClearFilterModified();
                    // Commits the edited filter. _refreshFilter makes the next FillOrders rebuild
                    // the visible lists with it.
                    OrderReviewFilter.PushFilter();

                    UpdateFilterDescription();

                    IsFilterExpaned.Value = false;

                    _refreshFilter = true;
                }
            }
        }

        /// <summary>
        /// Closing an open panel discards unaccepted edits and restores the description and
        /// SymbolRelatedFilterEnabled. Opening only flips the flag.
        /// </summary>
        public void ToggleFilterVisible()
        {
            bool expand = IsFilterExpaned.Value;

            if (expand)
            {
                OrderReviewFilter.ClearFilterModified();
                OrderReviewFilter.PopFilter();

                // The argument is ignored. The call recomputes from the restored
                // FilterSymbolActive.
                UpdateMarketEnabled(false);

                UpdateFilterDescription();
            }

            IsFilterExpaned.Value = !expand;
        }

        public void ClearFilter()
        {
            lock (_ordersLock)
            {
                // Panel state is left as it is. Only the filter, its caption and the refresh flag
                // change.
                OrderReviewFilter.ResetFilter();
                UpdateFilterDescription();
                _refreshFilter = true;
            }
        }

        protected override void Update(float time)
        {
            base.Update(time);

            _refreshTime -= time;

            // While the view is hidden the countdown keeps falling below zero, so the first Update
            // after it shows again refreshes at once.
            if (_refreshTime <= 0 && View.IsViewDisplayed)
            {
                FillOrders();
                _refreshTime = 1;
            }
        }

        /// <summary>
        /// Client events arrive off the UI thread, so the work is posted to UiTask. With no request
        /// in flight, as when the view was attached before the client started, HandleChangeAccount
        /// loads everything from page 0.
        /// </summary>
        private void TallelioStatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
        {
            if (args.NorsavanClientStatus == TallelioClientStatus.Started)
            {
                UiTask.BeginInvoke(() =>
                {
                    HasMulticurrencyAccount.Value = Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccount(account => account.IsMulticurrencyAccount) != null;

                    if (_orderHistoryRequest == null)
                    {
                        HandleChangeAccount();
                    }
                });
            }
        }

        private void OnTallelioTransExecutionHandler(object sender, OrderExecutionReport transaction)
        {
            lock (_ordersLock)
            {
                // Searches only the visible ActiveOrders, so a report for an order hidden by the
                // filter or not yet listed is dropped. Rows with no Order never match because of
                // the ?? false.
                OrderItem order = ActiveOrders.Find((OrderItem x) => (x.Order?.NormetorOrderId.Equals(transaction.NormetorOrderId) ?? false));
                if (order == null)
                {
                    return;
                }

                order.OnTransExecution(transaction);
            }
        }

        /// <summary>
        /// The old request is stopped first, so a reply for the previous account fails the sender
        /// check in OrderHistoryHandler. Paging then restarts from page 0.
        /// </summary>
        private void HandleChangeAccount()
        {
            StopProcessArchive();

            lock (_ordersLock)
            {
                _orderHistoryList.Clear();

                _archiveOrdersPage = 0;
                _archiveAllGet = false;
            }

            FillOrders();
            RequestArchiveOrders();
        }

        private void FillOrders()
        {
            lock (_ordersLock)
            {
                bool value = UpdateActiveOrders();
                // UpdateArchiveOrders sits on the left of || so it always runs. With value first,
                // a change in active orders would skip the archive update.
                value = UpdateArchiveOrders() || value;
                MergSortAndFilterVisibleData(value);
            }
        }

        /// <summary>
        /// Returns true when a row was added or removed. Adding or removing the show-all item does
        /// not count as a change.
        /// </summary>
        private bool UpdateActiveOrders()
        {
            List<Order> orders = Services.Get<TallelioClient>().GetActiveOrdesForAccount(NorsavanSettings.Instance.ActiveAccountNumber, !_activeAll);

            bool change = UpdateOrdersList(orders, _activeOrdersUnfiltered);

            // Drops items whose Order is no longer in the server list. When orders is null,
            // every order item is removed. The show-all button is kept here and handled below.
            int i = 0;
            while (i < _activeOrdersUnfiltered.Count)
            {
                OrderItem orderItem = _activeOrdersUnfiltered[i];
                if (orderItem != _showAllButton && (orders == null || orderItem != null && !orders.Contains(orderItem.Order)))
                {
                    change = true;
                    _activeOrdersUnfiltered.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // The show-all item is shown only while _activeAll is false and the client reports
            // future-dated active orders for the account. It is added to or removed from the
            // visible list directly, so it appears without a rebuild.
            if (_activeAll || !Services.Get<TallelioClient>().HasActiveOrdersForFuture(NorsavanSettings.Instance.ActiveAccountNumber))
            {
                if (_activeOrdersUnfiltered.Contains(_showAllButton))
                {
                    _activeOrdersUnfiltered.Remove(_showAllButton);
                }

                if (ActiveOrders.Contains(_showAllButton))
                {
                    ActiveOrders.Remove(_showAllButton);
                }
            }
            else
            {
                if (!_activeOrdersUnfiltered.Contains(_showAllButton))
                {
                    _activeOrdersUnfiltered.Add(_showAllButton);
                }

                if (!ActiveOrders.Contains(_showAllButton))
                {
                    ActiveOrders.Add(_showAllButton);
                }
            }

            return change;
        }

        private bool UpdateArchiveOrders()
        {
            // The archive rows merge two sources, the client's archive list and the paged history
            // list.
            List<Order> Archiveorders = Services.Get<TallelioClient>().GetArchiveOrdesForAccount(NorsavanSettings.Instance.ActiveAccountNumber);

            List<Order> orderHistory = _orderHistoryList;

            bool change = UpdateOrdersList(Archiveorders, _archiveOrdersUnfiltered);
            change = UpdateOrdersList(orderHistory, _archiveOrdersUnfiltered) || change;

            int i = 0;
            while (i < _archiveOrdersUnfiltered.Count)
            {
                // The show-more item has no Order in either source and would otherwise be removed.
                if (_archiveOrdersUnfiltered[i] is OrderItemMoreButton)
                {
                    i++;
                    continue;
                }

                // A row is kept while its Order is in either source. Example: an order that left
                // the client's archive but arrived in a history page stays listed.
                if ((Archiveorders == null || !Archiveorders.Contains(_archiveOrdersUnfiltered[i].Order))
                    && (orderHistory == null || !orderHistory.Contains(_archiveOrdersUnfiltered[i].Order)))
                {
                    change = true;
                    _archiveOrdersUnfiltered.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // Show-more is offered until paging ends.
            if (_archiveAllGet)
            {
                if (_archiveOrdersUnfiltered.Contains(_showMoreButton))
                {
                    _archiveOrdersUnfiltered.Remove(_showMoreButton);
                }

                if (ArchiveOrders.Contains(_showMoreButton))
                {
                    ArchiveOrders.Remove(_showMoreButton);
                }
            }
            else
            {
                if (!_archiveOrdersUnfiltered.Contains(_showMoreButton))
                {
                    _archiveOrdersUnfiltered.Add(_showMoreButton);
                }

                if (!ArchiveOrders.Contains(_showMoreButton))
                {
                    ArchiveOrders.Add(_showMoreButton);
                }
            }

            return change;
        }

        /// <summary>
        /// With _refreshFilter set, or with recreateData true, both visible lists are cleared and
        /// refilled from the unfiltered lists through the filter. With neither, the existing
        /// visible items are only sorted again.
        /// </summary>
        private void MergSortAndFilterVisibleData(bool recreateData)
        {
            // Taken once, so every comparison in the active sort splits current and future orders
            // by the same instant.
            System.DateTime now = System.DateTime.Now;

            if (_refreshFilter)
            {
                ArchiveOrders.Clear();
                ActiveOrders.Clear();

                _archiveOrdersUnfiltered.ForEach(
                    (OrderItem order) =>
                    {
                        if (OrderReviewFilter.CheckAgainstCurrentFilter(order))
                        {
                            ArchiveOrders.Add(order);
                        }
                    }
                    );

                _activeOrdersUnfiltered.ForEach(
                    (OrderItem order) =>
                    {
                        if (OrderReviewFilter.CheckAgainstCurrentFilter(order))
                        {
                            ActiveOrders.Add(order);
                        }
                    }
                    );

                _refreshFilter = false;
            }
            else if (recreateData)
            {
                ArchiveOrders.Clear();
                ActiveOrders.Clear();

                AddNewOrderItems(ActiveOrders, _activeOrdersUnfiltered);
                AddNewOrderItems(ArchiveOrders, _archiveOrdersUnfiltered);
            }

            // Newest TransactTime first, with a missing time compared as 0. Example: times 5 and 9
            // give Sign(9 - 5) = 1 for (5, 9), so 9 sorts first.
            ArchiveOrders.Sort(SortArchive);

            // Active order: null items and the show-all button (no Order) go last. Orders with a
            // future trade date go after current ones. Within each group the newest TransactTime
            // comes first, and ties are broken by NormetorOrderId ascending.
            ActiveOrders.Sort((o1, o2) =>
            {
                if (o1 == null || o1.Order == null)
                {
                    return 1;
                }

                if (o2 == null || o2.Order == null)
                {
                    return -1;
                }

                bool o1futureDate = o1.Order.TradeDate > now;
                bool o2futureDate = o2.Order.TradeDate > now;

                if (o1futureDate ^ o2futureDate)
                {
                    if (o1futureDate)
                        return 1;
                    else
                        return -1;
                }

                long time1 = o1.Order.TransactTime.HasValue ? o1.Order.TransactTime.GetValueOrDefault().ToBinary() : 0;
                long time2 = o2.Order.TransactTime.HasValue ? o2.Order.TransactTime.GetValueOrDefault().ToBinary() : 0;

                if (time1 == time2)
                {
                    // This assumes NormetorOrderId has a value for every order that reaches the
                    // list. Value on an empty nullable throws during the sort.
                    return o1.Order.NormetorOrderId.Value.CompareTo(o2.Order.NormetorOrderId.Value);
                }
                else
                {
                    return System.Math.Sign(time2 - time1);
                }
            });

            // The same order as the active sort but without the future-date split. Rows with no
            // Order, such as the show-more item, sort last.
            int SortArchive(OrderItem o1, OrderItem o2)
            {
                if (o1 == null || o1.Order == null)
                {
                    return 1;
                }

                if (o2 == null || o2.Order == null)
                {
                    return -1;
                }

                long time1 = o1.Order.TransactTime.HasValue ? o1.Order.TransactTime.GetValueOrDefault().ToBinary() : 0;
                long time2 = o2.Order.TransactTime.HasValue ? o2.Order.TransactTime.GetValueOrDefault().ToBinary() : 0;

                if (time1 == time2)
                {
                    return o1.Order.NormetorOrderId.Value.CompareTo(o2.Order.NormetorOrderId.Value);
                }
                else
                {
                    return System.Math.Sign(time2 - time1);
                }
            }
        }

        /// <summary>
        /// Appends, in unfiltered-list order, the rows that pass the committed filter. A null list
        /// adds nothing.
        /// </summary>
        private void AddNewOrderItems(ItemsList<OrderItem> shownItems, List<OrderItem> unfilteredItems)
        {
            if(unfilteredItems == null)
            {
                return;
            }

            foreach (OrderItem irof in unfilteredItems)
            {
                if (OrderReviewFilter.CheckAgainstCurrentFilter(irof))
                {
                    shownItems.Add(irof);
                }
            }
        }

        /// <summary>
        /// Matches each server order to an existing row with ==. Unmatched orders get a new row
        /// whose symbol is set with no provider, and matched rows refresh their values. Returns
        /// true only when rows were added. A null list returns false and leaves the rows untouched.
        /// </summary>
        private bool UpdateOrdersList(List<Order> orders, List<OrderItem> ordersItems)
        {
            if (orders == null) return false;

            bool change = false;
            bool isSymbolLongName = Welralin.CommonUi.CommonSettings.Instance.LongNames;

            foreach (Order order in orders)
            {
                OrderItem orderItem = ordersItems.Find(d => d.Order == order);
                if (orderItem == null)
                {
                    orderItem = new OrderItem(order, this);
                    change = true;
                    ordersItems.Add(orderItem);

                    orderItem.UpdateSymbol(isSymbolLongName, null);
                }
                else
                {
                    orderItem.UpdateValues(_quoteCurrencyEnabled);
                }
            }

            return change;
        }

        /// <summary>
        /// Does nothing when no request is held. A C# lock is re-entrant on the same thread, so
        /// callers already holding _ordersLock can call it.
        /// </summary>
        private void StopProcessArchive()
        {
            lock (_ordersLock)
            {
                if (_orderHistoryRequest != null)
                {
                    _orderHistoryRequest.StopProcess = true;
                    _orderHistoryRequest.OrderHistoryHandler -= OrderHistoryHandler;
                    _orderHistoryRequest = null;
                }
            }
        }

        private void RequestArchiveOrders()
        {
            // Only one history request is live at a time, and any earlier one is stopped and
            // detached first.
            StopProcessArchive();

            lock (_ordersLock)
            {
                int page = _archiveOrdersPage;

                _orderHistoryRequest = OrderHistory.GetArchiveOrderHistoryRequest();
                _orderHistoryRequest.AccountNumber = NorsavanSettings.Instance.ActiveAccountNumber;
                // Each page covers today only. Example: after two non-empty replies the request
                // asks for page 2 with 30 rows.
                _orderHistoryRequest.StartDate = System.DateTime.Today;
                _orderHistoryRequest.EndDate = System.DateTime.Today;
                _orderHistoryRequest.NorsavanPageNumber = page;
                _orderHistoryRequest.NorsavanPageRowNumber = _requestNumberToGet;
                _orderHistoryRequest.OrderHistoryHandler += OrderHistoryHandler;

                Services.Get<TallelioClient>().SendOrderHistory(_orderHistoryRequest);
            }
        }

        /// <summary>
        /// A page is appended to _orderHistoryList after skipping orders the client already holds
        /// in its archive list, compared by NormetorOrderId, so the same order does not show twice.
        /// An invalid or empty reply ends paging. The page counter moves only when rows arrive.
        /// </summary>
        private void OrderHistoryHandler(object sender, OrderHistoryEventArgs e)
        {
            // The client calls this under its own lock, while FillOrders takes _ordersLock and then
            // the client's: the list work runs off the client's thread, as in OrdersHistoryController.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                lock (_ordersLock)
                {
                    // Drops replies from a request that was stopped or replaced, for example after
                    // an account change or detach.
                    if (!ReferenceEquals(sender, _orderHistoryRequest))
                    {
                        return;
                    }

                    if (e.IsValid && e.HistoryOrders.Count > 0)
                    {
                        List<Order> orders = Services.Get<TallelioClient>().GetArchiveOrdesForAccount(NorsavanSettings.Instance.ActiveAccountNumber);
                        if (orders == null || orders.Count == 0)
                        {
                            _orderHistoryList.AddRange(e.HistoryOrders);
                        }
                        else
                        {
                            foreach (Order order in e.HistoryOrders)
                            {
                                // Rows are compared by NormetorOrderId. Example: with ids 10 and
                                // 11 in the client archive, a page holding 11 and 12 appends only
                                // 12.
                                if (orders.Find(d => d.NormetorOrderId.Value == order.NormetorOrderId.Value) == null)
                                {
                                    _orderHistoryList.Add(order);
                                }
                            }
                        }

                        // The page still advances when every row of the page was a duplicate.
                        _archiveOrdersPage++;
                        if (e.ReceiveAllOrders)
                        {
                            _archiveAllGet = true;
                        }
                    }
                    else
                    {
                        _archiveAllGet = true;
                    }

                    // The request finishes here so ShowMore can start the next page.
                    // _orderHistoryRequest returns to null, which TallelioStatusChangedHandler treats as
                    // having no request in flight.
                    StopProcessArchive();
                }
            });
        }

        /// <summary>
        /// Stores the flag for later UpdateValues calls and pushes it to every row in both
        /// unfiltered lists now.
        /// </summary>
        private void OnValuationCurrencyChanged(DataObjects.ValuationCurrencyType newValue)
        {
            lock (_ordersLock)
            {
                _quoteCurrencyEnabled = newValue == DataObjects.ValuationCurrencyType.Quote;

                for (int i = 0; i < _activeOrdersUnfiltered.Count; i++)
                {
                    _activeOrdersUnfiltered[i].UpdateCurrencyValue(_quoteCurrencyEnabled);
                }

                for (int i = 0; i < _archiveOrdersUnfiltered.Count; i++)
                {
                    _archiveOrdersUnfiltered[i].UpdateCurrencyValue(_quoteCurrencyEnabled);
                }
            }
        }

        /// <summary>
        /// The argument is ignored, so this can serve either ValueChanged event. Example: a
        /// multicurrency account with no symbol filter gives true, and picking a symbol makes it
        /// false.
        /// </summary>
        private void UpdateMarketEnabled(bool newValue)
        {
            SymbolRelatedFilterEnabled.Value = HasMulticurrencyAccount.Value && !OrderReviewFilter.FilterSymbolActive.Value;
        }

        /// <summary>
        /// Provider callbacks can come from other threads, so the properties are stored and spread
        /// under the lock. Button rows are skipped by type, as is any row with no Symbol.
        /// </summary>
        public void OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties)
        {
            lock (_ordersLock)
            {
                _properties.InsertSymbolProperties(symbolData, symbolProperties);
                UpdateOrderList(_activeOrdersUnfiltered);
                UpdateOrderList(_archiveOrdersUnfiltered);
            }

            void UpdateOrderList(List<OrderItem> list)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (!(list[i] is OrderItemMoreButton)
                        && !(list[i] is OrderItemShowAllButton)
                        && list[i].Symbol != null
                        && list[i].Symbol.isEqualsSymbol(symbolData))
                    {
                        list[i].UpdateSymbolProperties(symbolProperties);
                    }
                }
            }
        }

        /// <summary>
        /// Subscriptions here are made only for SymbolProperties, so the remaining receiver
        /// callbacks have nothing to do.
        /// </summary>
        public void OnSessionChanged(System.DateTime date) { }
        public void OnRecord(ref Record record) { }
        public void OnCurrentState(ref CurrentState currentState) { }
        public void OnOffersLine(ref OffersLines offersLines) { }
        public void OnSynchroniaztion(Synchronization synchronization) { }
        public void OnSynchronizationStep(int step) { }
        public void OnLastTransaction(LatestTransactions.LastTransaction[] transactions) { }
        public void OnHistory(ElteVex.Containers.History history) { }
        public void OnDataOperations(ElteVex.DataOperations.DataOperations historyOperations) { }
    }
}

/*
 * Backs an order-history view by turning filter and date choices into an order-history request,
 * sending it through the client, and filling the bindable Orders list with the results. Filter
 * popups change OrderHistoryFilter under _ordersLock. AcceptFilter commits the filter and starts a
 * new request, and ClearFilter resets it. Responses arrive in a handler that drops any reply whose
 * sender is not the current request, merges paged results and keeps a "more" placeholder at the
 * end while the server reports unsent orders. Event hooks are added in OnViewAttached and removed
 * in OnViewDetached, in both cases only when Parent is an OrdersController.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Cs;
using Sitana.Framework;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Content;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Templates;
using Sitana.Framework.Ui.Views.Components;
using Welralin.FenveTec.DataObjects;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.Views;
using ElteVex.Containers;
using static ElteVex.Containers.LatestTransactions;
using ElteVex.Enums;
using ElteVex.EnumTools;
using ElteVex.Provider;
using Welralin.FenveTec.DataObject;
using ElteVex;
using ElteVex.DataOperations;
using ElteVex.Interfaces;
using Welralin.CommonUi.Controllers.Popups;
using Welralin.CommonUi.DataObjects;
using System.Threading.Tasks;
using EvroMex;
using EvroMex.Accounts;
using EvroMex.MessagesSend;
using Welralin.CommonUi.Logic;


namespace Welralin.FenveTec.Controllers
{
	/// <summary>
	/// Acts as the activity processor for each OrderItem it creates, passing this to the item's
	/// constructor, and as the data receiver for symbol quote subscriptions.
	/// </summary>
	public class OrdersHistoryController : UiController, DataObjects.OrderItem.IOrderActivityChangedProcessor, IDataReceiver
	{
		/// <summary>
		/// Upper bound applied in Refresh(int), so a reload never asks for more than 600 rows
		/// however many are loaded.
		/// </summary>
		const int MaxRequestNumberToGet = 600;
		/// <summary>
		/// Page size for the first load and for ShowMore; Refresh() also uses it as the minimum row
		/// count.
		/// </summary>
		const int RequestNumberToGet = 30;

		/// <summary>
		/// Starts true, so the filter panel is open before anything has been requested.
		/// </summary>
		public SharedValue<bool> IsFilterExpaned = new SharedValue<bool>( true );
		/// <summary>
		/// Stays false until AcceptFilter; while false, Refresh(int) returns at once and no history
		/// is requested.
		/// </summary>
		public SharedValue<bool> IsFilterSet = new SharedValue<bool>();
		public SharedValue<bool> HasMulticurrencyAccount = new SharedValue<bool>();

		public readonly ItemsList<OrderItem> Orders = new ItemsList<OrderItem>();
		public readonly SharedString DateFrom = new SharedString();
		public readonly SharedString DateTo = new SharedString();
		public readonly OrderFilter OrderHistoryFilter = new OrderFilter();
		public readonly SharedString FilterDescription = new SharedString();
		public readonly SharedValue<bool> SymbolRelatedFilterEnabled = new SharedValue<bool>();

		/// <summary>
		/// Guards Orders, _properties, the filter, the request field and _filterSymbolCache, which
		/// UI callbacks and the task in HistoryControllerOrderHistoryHandler both touch.
		/// </summary>
		readonly object _ordersLock = new object();

		readonly OrdersPropertiesContainer _properties = new OrdersPropertiesContainer();

		/// <summary>
		/// Placeholder row kept only at the end of Orders; GetOrdersNumber leaves it out of the
		/// count.
		/// </summary>
		readonly OrderItemMoreButton _moreButton = new OrderItemMoreButton();
		bool _isVisible;
		bool _quoteCurrencyEnabled;
		/// <summary>
		/// While true, ToggleFilterVisible does not call ClearFilterModified before PopFilter.
		/// </summary>
		bool _historyCleared = true;

		DateTime _dateFrom;
		DateTime _dateTo;
		/// <summary>
		/// Set by either date picker so that AcceptFilter re-requests even when OrderHistoryFilter
		/// itself is unchanged.
		/// </summary>
		bool _dateModified;

		/// <summary>
		/// The request now in flight; the response handler compares its sender with this reference
		/// to reject replies to replaced requests.
		/// </summary>
		OrderHistory _orderHistoryRequest;

		/// <summary>
		/// Symbols seen in loaded orders, offered as choices by ChangeSymbolFilter; cleared
		/// whenever Orders is reloaded.
		/// </summary>
		readonly HashSet<Symbol> _filterSymbolCache = new HashSet<Symbol>();

		public OrdersHistoryController()
		{
			OrderHistoryFilter.ResetFilter();
			ResetDateFilter();
		}

		void DataObjects.OrderItem.IOrderActivityChangedProcessor.OrderActivityChanged( OrderItem item )
		{
		}

		/// <summary>
		/// Registers the item's symbol under the lock; the callback subscribes to expanded quotes
		/// with this controller as receiver. When properties are already stored they are applied to
		/// the item at once; otherwise OnSymbolProperties applies them when they arrive.
		/// </summary>
		void DataObjects.OrderItem.IOrderActivityChangedProcessor.OrderSymbolSubscribe( OrderItem item )
		{
			lock( _ordersLock )
			{
				Symbol symbol = item.Symbol;

				SymbolProperties symbolProperties = _properties.RegisterSymbol( symbol, subscribedSymbol =>
				{
					ProvidersManager.Instance.Get( subscribedSymbol.ProviderCode )
						.SubscribeSymbol( new SubscribeParams()
						{
							DataReceiver = this,
							SubscribeDataTypeAndInterval = SubscribeType.ExpandedQuote,
							Symbol = subscribedSymbol
						} );
				});

				if( symbolProperties != null )
				{
					item.UpdateSymbolProperties( symbolProperties );
				}
			}
		}

		/// <summary>
		/// Mirror of OrderSymbolSubscribe: the callback stops the quote subscription for this
		/// receiver.
		/// </summary>
		void DataObjects.OrderItem.IOrderActivityChangedProcessor.OrderSymbolUnsubscribe( OrderItem item )
		{
			lock( _ordersLock )
			{
				Symbol symbol = item.Symbol;

				_properties.UnregisterSymbol( symbol, subscribedSymbol =>
				{
					ProvidersManager.Instance.Get( subscribedSymbol.ProviderCode )
						.StopSubscribeSymbol( new UnSubscribeParams()
						{
							DataReceiver = this,
							Symbol = subscribedSymbol
						} );
				});
			}
		}

		/// <summary>
		/// Passes the request to the parent; nothing happens if the parent is not an
		/// OrdersController.
		/// </summary>
		void DataObjects.OrderItem.IOrderActivityChangedProcessor.OrderMoreTransaction( OrderItem item )
		{
			( Parent as OrdersController )?.OnOrderMoreTransaction( item );
		}

		/// <summary>
		/// Every handler added here is removed in OnViewDetached, so the two lists must change
		/// together.
		/// </summary>
		protected override void OnViewAttached()
		{
			if( Parent is OrdersController orders )
			{
				View.ViewDisplayChanged += View_ViewDisplayChanged;
				orders.AddDetachController( this );

				SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged += ActiveAccountChanged;
				SingletonSettings<CommonSettings>.Instance.LongNamesChanged += OnCommonSettingsLongNamesChanged;

				ProvidersManager.Instance.ProviderReceivedSymbols += OnProviderReceivedSymbols;

				var client = Services.Get<TallelioClient>();
				client.OrderHistoryUpdateHandler += HistoryControllerOrderExecutionHandler;
				client.StatusChangedHandler += TallelioClientStatusChangedHandler;

				orders.ValuationCurrencyHistory.ValueChanged += OnValuationCurrencyChanged;
				HasMulticurrencyAccount.ValueChanged += UpdateMarketEnabled;
				OrderHistoryFilter.FilterSymbolActive.ValueChanged += UpdateMarketEnabled;

				// Initial value; TallelioClientStatusChangedHandler recomputes it after each
				// reconnect.
				HasMulticurrencyAccount.Value = Services.Get<NorsavanServiceProvider>()
					.GetSpecificBrokerAccount( account => account.IsMulticurrencyAccount ) != null;
			}
		}

		public override void OnViewDetached()
		{
			if( Parent is OrdersController orders )
			{
				// Stops the pending request first so its handler is unhooked before the symbol
				// subscriptions are torn down.
				StopProcessHistory();

				lock( _ordersLock )
				{
					// Each stored symbol is handed to the callback, which stops its quote
					// subscription.
					_properties.Clear( subscribedSymbol => 
					{
						ProvidersManager.Instance.Get( subscribedSymbol.ProviderCode )
							.StopSubscribeSymbol( new UnSubscribeParams()
							{
								DataReceiver = this,
								Symbol = subscribedSymbol
							} );
					});
				}

				SingletonSettings<NorsavanSettings>.Instance.ActiveAccountChanged -= ActiveAccountChanged;
				SingletonSettings<CommonSettings>.Instance.LongNamesChanged -= OnCommonSettingsLongNamesChanged;

				ProvidersManager.Instance.ProviderReceivedSymbols -= OnProviderReceivedSymbols;

				View.ViewDisplayChanged -= View_ViewDisplayChanged;

				var client = Services.Get<TallelioClient>();
				client.OrderHistoryUpdateHandler -= HistoryControllerOrderExecutionHandler;
				client.StatusChangedHandler -= TallelioClientStatusChangedHandler;
				orders.ValuationCurrencyHistory.ValueChanged -= OnValuationCurrencyChanged;
				HasMulticurrencyAccount.ValueChanged -= UpdateMarketEnabled;
				OrderHistoryFilter.FilterSymbolActive.ValueChanged -= UpdateMarketEnabled;

				// Prevents later status or account events from triggering a refresh while
				// detached.
				_isVisible = false;
			}
		}

		void OnCommonSettingsLongNamesChanged()
		{
			bool isSymbolLongName = SingletonSettings<CommonSettings>.Instance.LongNames;

			lock( _ordersLock )
			{

				Orders.ForEach( item =>
				{
					item.UpdateShowSymbolLongName( isSymbolLongName );
				} );
			}
		}

		/// <summary>
		/// Gives every loaded item the chance to complete a symbol it could not fill in before this
		/// provider delivered its symbols.
		/// </summary>
		void OnProviderReceivedSymbols( ProviderBase provider )
		{
			bool isSymbolLongName = SingletonSettings<CommonSettings>.Instance.LongNames;

			lock( _ordersLock )
			{
				Orders.ForEach( item =>
				{
					item.UpdateSymbolIfNotInitialized( isSymbolLongName, provider );
				} );
			}
		}

		/// <summary>
		/// Asks for the next page on the existing request, so its handler is still attached and
		/// results go through MergeOrdersOnEnd. With 60 orders loaded the page is 60 / 30 = 2, with
		/// 30 rows.
		/// </summary>
		public void ShowMore()
		{
			int page = GetOrdersNumber() / RequestNumberToGet;

			_orderHistoryRequest.NorsavanPageNumber = page;
			_orderHistoryRequest.NorsavanPageRowNumber = RequestNumberToGet;

			Services.Get<TallelioClient>().GetMoreOrderHistory( _orderHistoryRequest );
		}

		public void ChangeDirectionFilter( UiView sender )
		{
			ChooseOption.ShowPopup(NorsavanDataHelper.PopupOrderSideItems, sender, delegate(object id)
			{
				lock (_ordersLock)
				{
					OrderHistoryFilter.OnDirection((ElteVex.Enums.OrderSide.SideValue)id);
				}
            });
		}

		/// <summary>
		/// The cache is copied under the lock so the popup gets a stable list. Picking a symbol
		/// also sets its market, and the clear callback resets both to null.
		/// </summary>
		public void ChangeSymbolFilter(UiView sender)
		{
			IEnumerable<Symbol> filterList;

			lock( _ordersLock )
			{
				filterList = _filterSymbolCache.ToList();
			}

			ChooseAssetControllerFilter.Show( UiDispositionAndContent.Side.Right, symbol =>
			{
				lock( _ordersLock )
				{
					OrderHistoryFilter.OnSymbol( symbol );
					OrderHistoryFilter.OnMarket( symbol.Market );
				}
			}, () =>
			{
				lock( _ordersLock )
				{
					OrderHistoryFilter.OnSymbol( null );
					OrderHistoryFilter.OnMarket( null );
				}
			}, filterList);
		}

	    public void ChangeMarketFilter( UiView sender )
	    {
	        ChooseOption.ShowPopup(NorsavanDataHelper.PopupMarketItems, sender, delegate(object id)
	        {
	            lock (_ordersLock)
	            {
	                OrderHistoryFilter.OnMarket(id);
	            }
	        });
        }

		/// <summary>
		/// The popup starts with an "any" entry whose id is null. Label index 0 is skipped because
		/// that entry takes its place, and every other label maps to
		/// OrderStatus.FromHistoryLabelIndex(index). With labels [a, b, c], the items are any, b
		/// (index 1) and c (index 2).
		/// </summary>
		public void ChangeStatusFilter( UiView sender )
		{
			List<ChoosePopupController.Item> filterLabels = new List<ChoosePopupController.Item>
			{
				new ChoosePopupController.DefaultItem( null, AppDictionary.Instance[":OrdersContentFilterAny"] ),
			};

			int index = 0;
			foreach( string filterLabel in OrderStatus.LabelsHistoryOrderStatuses )
			{
				if( index == 0 )
				{
					index++;
					continue;
				}

				filterLabels.Add(new ChoosePopupController.DefaultItem(OrderStatus.FromHistoryLabelIndex(index), filterLabel));
				index++;
			}

			ChooseOption.ShowPopup(filterLabels, sender, delegate(object id)
			{
				lock (_ordersLock)
				{
					OrderHistoryFilter.OnStatus(id);
				}
			});
		}

		/// <summary>
		/// Offers the four settlement currencies returned by GetSettlementCurrencies.
		/// </summary>
		public void ChangeSettlementCurrencyFilter( UiView sender )
		{
			ChangeCurrencyFilter(sender, true, GetSettlementCurrencies());
		}

		/// <summary>
		/// The quote list adds GBX, CHF and CAD to the four settlement currencies.
		/// </summary>
		public void ChangeQuoteCurrencyFilter( UiView sender )
		{
			ChangeCurrencyFilter(sender, false, GetQuoteCurrencies());
		}

		private List<Currency> GetSettlementCurrencies()
		{
			var currencyNames = new List<Currency>(); 
			var values = new Currency.ValueType[]
			{
				Currency.ValueType.PLN,
				Currency.ValueType.USD,
				Currency.ValueType.EUR,
				Currency.ValueType.GBP,
			};
			foreach (var value in values)
			{
				currencyNames.Add(new Currency(value));
			}
			
			return currencyNames;

		}

		private List<Currency> GetQuoteCurrencies()
		{
			var currencyNames = new List<Currency>(); 
			var values = new Currency.ValueType[]
			{
				Currency.ValueType.PLN,
				Currency.ValueType.USD,
				Currency.ValueType.EUR,
				Currency.ValueType.GBP,
				Currency.ValueType.GBX,
				Currency.ValueType.CHF,
				Currency.ValueType.CAD,
			};
			foreach (var value in values)
			{
				currencyNames.Add(new Currency(value));
			}
			return currencyNames;
		}

		/// <summary>
		/// The Currency object itself is the popup id, and null means "any". The flag picks whether
		/// the settlement or the quote filter receives it.
		/// </summary>
		private void ChangeCurrencyFilter( UiView sender, bool settlementCurrency , IEnumerable<Currency> currencyNames)
        {
			List<ChoosePopupController.Item> filterLabels = new List<ChoosePopupController.Item>
			{
				new ChoosePopupController.DefaultItem(null, AppDictionary.Instance[":OrdersContentFilterAnyF"]),
			};
			
            foreach( var currencyName in currencyNames )
			{
				filterLabels.Add(new ChoosePopupController.DefaultItem(currencyName, currencyName.ValueDesc));
			}

			ChooseOption.ShowPopup( filterLabels, sender, delegate( object id )
            {
				lock( _ordersLock )
				{
					if( settlementCurrency )
						OrderHistoryFilter.OnSettlementCurrency(id);
					else
						OrderHistoryFilter.OnQuoteCurrency(id);
	            }
            } );
        }

		/// <summary>
		/// Dates are capped at now. If the chosen from-date is later than the to-date, the to-date
		/// moves up to it, so the range never inverts.
		/// </summary>
		public void ChooseDateFrom( UiButton sender )
		{
			ChooseDateTime.ShowPopup(sender, _dateFrom, DateTime.MinValue, DateTime.Now, false, date =>
            {
                _dateFrom = date;
                if (_dateTo < date)
                {
                    _dateTo = date;
                }

                _dateModified = true;
                UpdateDateStrings();
            });
		}

		/// <summary>
		/// Mirror of ChooseDateFrom: choosing a to-date earlier than the from-date pulls the
		/// from-date down to it.
		/// </summary>
		public void ChooseDateTo( UiButton sender )
		{
			ChooseDateTime.ShowPopup(sender, _dateTo, DateTime.MinValue, DateTime.Now, false, date =>
            {
                _dateTo = date;
                if (_dateFrom > date)
                {
                    _dateFrom = date;
                }

                _dateModified = true;
                UpdateDateStrings();
            });
		}

		/// <summary>
		/// Joins the filter's own description parts and the formatted date range into one caption.
		/// </summary>
		void UpdateFilterDescription()
		{
			FilterDescription.Clear();
		    var descr = OrderHistoryFilter.GetFilterDescriptionList();
            descr.Add( NorsavanDataHelper.FormatFromToDateTimeFilter( _dateFrom, _dateTo ) );
            FilterDescription.StringValue = NorsavanDataHelper.FormatCaptionFilter(descr);
		}

		/// <summary>
		/// Always collapses the panel and marks the filter as set. Only when the filter or the
		/// dates changed does it commit with PushFilter, clear the list and request the first 30
		/// rows; otherwise the current list is kept.
		/// </summary>
		public void AcceptFilter()
		{
			_historyCleared = false;
            IsFilterExpaned.Value = false;
            IsFilterSet.Value = true;
            UpdateFilterDescription();

		    lock( _ordersLock )
		    {
		        if( OrderHistoryFilter.IsFilterModified || _dateModified )
		        {
		            OrderHistoryFilter.ClearFilterModified();
		            OrderHistoryFilter.PushFilter();
		            _dateModified = false;

		            Orders.Clear();
		            Refresh( RequestNumberToGet );
		        }
	        }
        }

		/// <summary>
		/// Collapsing an open panel calls PopFilter, the counterpart of the PushFilter in
		/// AcceptFilter, and recomputes SymbolRelatedFilterEnabled. Opening it only flips the flag.
		/// </summary>
		public void ToggleFilterVisible()
		{
			bool isFilterSet = IsFilterExpaned.Value;
			if( isFilterSet )
			{
				if( ! _historyCleared )
					OrderHistoryFilter.ClearFilterModified();

				OrderHistoryFilter.PopFilter();
				UpdateMarketEnabled( false );
			}
			IsFilterExpaned.Value = ! isFilterSet;
		}

		/// <summary>
		/// IsFilterSet becomes false first, so the Refresh call at the end returns at once and the
		/// list stays empty until the next AcceptFilter.
		/// </summary>
		public void ClearFilter()
		{
			_historyCleared = true;
            IsFilterSet.Value = false;

            lock( _ordersLock )
            {
                OrderHistoryFilter.ResetFilter();
                ResetDateFilter();

                Orders.Clear();
                ResetFilterCache();

                UpdateFilterDescription();
                Refresh( RequestNumberToGet );
            }
		}

		/// <summary>
		/// Each time the view becomes visible, the list is reloaded.
		/// </summary>
		void View_ViewDisplayChanged( bool visible )
		{
			_isVisible = visible;
			if( visible )
			{
				Refresh();
			}
		}

		/// <summary>
		/// The multicurrency check runs through UiTask.BeginInvoke. The list reloads only if the
		/// view is visible at that moment.
		/// </summary>
		void TallelioClientStatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
		{
			if (args.NorsavanClientStatus == TallelioClientStatus.Connected)
			{
				UiTask.BeginInvoke(() =>
				{
					HasMulticurrencyAccount.Value = Services.Get<NorsavanServiceProvider>()
						.GetSpecificBrokerAccount(account => account.IsMulticurrencyAccount) != null;
				});

				if (_isVisible)
				{
					Refresh();
				}
			}
		}

		/// <summary>
		/// When hidden, only clears the orders so that rows from the previous account are not
		/// shown; the reload happens when the view is shown again.
		/// </summary>
		void ActiveAccountChanged()
		{
			if( _isVisible )
			{
				Refresh();
			}
			else
			{
				lock( _ordersLock )
				{
					Orders.Clear();
					ResetFilterCache();
				}
			}
		}

		/// <summary>
		/// The count is read before clearing, so the reload brings back at least as many rows as
		/// were loaded. With 75 loaded it asks for 75; with 10 it asks for 30.
		/// </summary>
		void Refresh()
		{
			int ordersNumber = GetOrdersNumber();

			lock( _ordersLock )
			{
				Orders.Clear();
				ResetFilterCache();
			}
			Refresh( ordersNumber > RequestNumberToGet ? ordersNumber : RequestNumberToGet );
		}

		/// <summary>
		/// Does nothing until a filter is accepted. Values above the cap are clamped, so 900
		/// becomes 600. The request is queued through UiTask, skipped when there is no active
		/// broker account, and any exception it raises is swallowed.
		/// </summary>
		void Refresh( int requestNumber )
		{
			if( ! IsFilterSet.Value )
			{
				return;
			}

			if( requestNumber > MaxRequestNumberToGet )
				requestNumber = MaxRequestNumberToGet;

			UiTask.BeginInvoke( () =>
			{
				try
				{
					if( Services.Get<NorsavanServiceProvider>().GetActiveBrokerAccount() != null )
					{
						OrderNewHistory( requestNumber );
					}
				}
				catch( Exception )
				{
				}
			} );
		}

		/// <summary>
		/// Default range is the seven days before today, ending at today's midnight; it counts as
		/// unmodified.
		/// </summary>
		void ResetDateFilter()
		{
			_dateTo = DateTime.Today;
			_dateFrom = _dateTo.AddDays(-7);
			_dateModified = false;

			UpdateDateStrings();
		}

		void UpdateDateStrings()
		{
			DateFrom.StringValue = DateTimeHelper.FormatShortDate( _dateFrom, false );
			DateTo.StringValue = DateTimeHelper.FormatShortDate( _dateTo, false );
		}

		/// <summary>
		/// Besides flagging the request to stop, unhooks and forgets it, so any late reply fails
		/// the reference check in the handler.
		/// </summary>
		void StopProcessHistory()
		{
			if( _orderHistoryRequest != null )
			{
				_orderHistoryRequest.StopProcess = true;
				_orderHistoryRequest.OrderHistoryHandler -= HistoryControllerOrderHistoryHandler;
				_orderHistoryRequest = null;
			}
		}

		/// <summary>
		/// Skipped while the login screen is open. Any previous request is stopped, and the new one
		/// is built under the lock and sent outside it.
		/// </summary>
		private void OrderNewHistory( int requestNumber )
		{
            if( MainController.Current.IsOpenedLoginScreen.Value )
                return;

			StopProcessHistory();

			lock( _ordersLock )
			{
				_orderHistoryRequest = new OrderHistory {AccountNumber = SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber};
				_orderHistoryRequest.Isin = OrderHistoryFilter.CurrentSymbolFilter?.Isin;
				// A status value of -1 is treated as "any" and sent as null.
				_orderHistoryRequest.OrderStatus = OrderHistoryFilter.CurrentOrderStatusFilter != null && (int)OrderHistoryFilter.CurrentOrderStatusFilter.Value != -1 ? OrderHistoryFilter.CurrentOrderStatusFilter : null;
				// A null direction requests both sides; true maps to Buy and false to Sell.
				_orderHistoryRequest.OrderSide = OrderHistoryFilter.CurrentDirectionFilter == null ?
				                                                                               null :
				                                                                               OrderHistoryFilter.CurrentDirectionFilter.Value == true ?
				                                                                                                                              (OrderSide) OrderSide.SideValue.Buy :
				                                                                                                                              (OrderSide) OrderSide.SideValue.Sell;
				// A chosen symbol's market takes precedence over the separate market filter.
				_orderHistoryRequest.NorsavanExchangeShortName = OrderHistoryFilter.CurrentSymbolFilter != null ? OrderHistoryFilter.CurrentSymbolFilter.Market.ShortName : OrderHistoryFilter.CurrentMarketFilter?.ShortName;

				_orderHistoryRequest.QuoteCurrency = OrderHistoryFilter.CurrentQuoteFilter;
				_orderHistoryRequest.SettlementCurrency = OrderHistoryFilter.CurrentSettlementFilter;

				_orderHistoryRequest.MarketId = (MarketId) MarketId.MarketIdValue.Any;
				_orderHistoryRequest.StartDate = _dateFrom;
				_orderHistoryRequest.EndDate = _dateTo;
				_orderHistoryRequest.NorsavanPageRowNumber = requestNumber;
				_orderHistoryRequest.OrderHistoryHandler += HistoryControllerOrderHistoryHandler;
			}

			Services.Get<TallelioClient>().SendOrderHistory(_orderHistoryRequest);
		}


		/// <summary>
		/// Work moves to a background task under the lock. The placeholder is removed first and
		/// added back only when the reply is valid and says not all orders were sent. An empty list
		/// is replaced whole; a non-empty one gets the new rows merged onto its end.
		/// </summary>
		void HistoryControllerOrderHistoryHandler( object sender, OrderHistoryEventArgs args )
		{
			Task.Factory.StartNew( () =>
			{
				try
				{
					lock( _ordersLock )
					{
						if( ! ReferenceEquals( sender, _orderHistoryRequest ) )
						{
							return;
						}

						if( Orders.Contains( _moreButton ) )
						{
							Orders.Remove( _moreButton );
						}

						if( args.IsValid )
						{
							if( Orders.Count > 0 )
							{
								MergeOrdersOnEnd( args.HistoryOrders );
							}
							else
							{
								bool isSymbolLongName = SingletonSettings<CommonSettings>.Instance.LongNames;

								var receivedOrders = args.HistoryOrders.Select( x => new OrderItem( x, this ) ).ToList();

								foreach( var orderItem in receivedOrders )
								{
									orderItem.UpdateSymbol( isSymbolLongName, null );
								}

								UpdateFilterCache( receivedOrders );

								Orders.SetItems( receivedOrders );
							}

							if( ! args.ReceiveAllOrders && ! Orders.Contains( _moreButton ) )
							{
								Orders.Add( _moreButton );
							}
						}
					}
				}
				catch( Exception )
				{
				}
			} );
		}

		/// <summary>
		/// Replaces a matching order in place with a fresh item, keeping its position. Executions
		/// for orders not in the list are ignored.
		/// </summary>
		void HistoryControllerOrderExecutionHandler( object sender, OrderExecutionEventArgs args )
		{
			if( args != null )
			{
				lock( _ordersLock )
				{
					var orderIndex = FindOrderIndex( Orders, args.Order );

					if( orderIndex != null )
					{
						Orders.RemoveAt( orderIndex.Value );

						var orderItem = new OrderItem( args.Order, this );
						Orders.Insert( orderIndex.Value, orderItem );

						bool isSymbolLongName = SingletonSettings<CommonSettings>.Instance.LongNames;
						orderItem.UpdateSymbol( isSymbolLongName, null );
					}
				}
			}
		}

		/// <summary>
		/// Stores the mode and pushes it to each row.
		/// </summary>
		void OnValuationCurrencyChanged( ValuationCurrencyType newValue )
		{
			lock( _ordersLock )
			{
				_quoteCurrencyEnabled = newValue == ValuationCurrencyType.Quote;

				for( int i = 0; i < Orders.Count; ++i )
				{
					Orders[i].UpdateCurrencyValue( _quoteCurrencyEnabled );
				}
			}
		}

		/// <summary>
		/// The argument is ignored; the flag is on only for a multicurrency account with no active
		/// symbol filter.
		/// </summary>
		void UpdateMarketEnabled( bool newValue )
		{
			SymbolRelatedFilterEnabled.Value = HasMulticurrencyAccount.Value && ! OrderHistoryFilter.FilterSymbolActive.Value;
		}

		/// <summary>
		/// Looks for the last loaded order in the new page. If it is absent, the whole page is
		/// appended; if found, only the rows after it are appended, and nothing if it is last. With
		/// the match at index 4 of 30 rows, rows 5 to 29 (25 items) are added.
		/// </summary>
		void MergeOrdersOnEnd( List<Order> newOrders )
		{
			if( newOrders.Count > 0 )
			{
				int? orderIndex = FindOrderIndex( newOrders, Orders.Last().Order );

				List<OrderItem> receivedOrders = null;
				if( orderIndex == null )
				{
					receivedOrders = newOrders.Select( x => new OrderItem( x, this ) ).ToList();
				}
				else if( ( orderIndex.Value + 1 ) < newOrders.Count )
				{
					receivedOrders = newOrders.GetRange( orderIndex.Value + 1, ( newOrders.Count - orderIndex.Value - 1 ) )
												.Select( x => new OrderItem( x, this ) ).ToList();
				}

				if( receivedOrders != null )
				{
					bool isSymbolLongName = SingletonSettings<CommonSettings>.Instance.LongNames;

					foreach( var orderItem in receivedOrders )
					{
						orderItem.UpdateSymbol( isSymbolLongName, null );
					}

					UpdateFilterCache( receivedOrders );

					AddOrderItemsOnEnd( receivedOrders );
				}
			}
		}

		/// <summary>
		/// Orders without a symbol are not cached; the HashSet drops duplicates.
		/// </summary>
		void UpdateFilterCache( List<OrderItem> orders )
		{
			orders.ForEach( item =>
			{
				if( item.Symbol != null )
				{
					_filterSymbolCache.Add( item.Symbol );
				}
			} );
		}

		void ResetFilterCache()
		{
			_filterSymbolCache.Clear();
		}

		void AddOrderItemsOnEnd( IEnumerable<OrderItem> orders )
		{
			foreach( OrderItem order in orders )
			{
				Orders.Add( order );
			}
		}

		/// <summary>
		/// Leaves the placeholder out so page numbers and reload sizes count real orders only.
		/// </summary>
		int GetOrdersNumber()
		{
			lock( _ordersLock )
			{
				return Orders.Contains( _moreButton ) ? Orders.Count - 1 : Orders.Count;
			}
		}

		/// <summary>
		/// Matches on NormetorOrderId and returns the first hit's position, or null when none
		/// matches.
		/// </summary>
		int? FindOrderIndex( IEnumerable<Order> serchList, Order order )
		{
			// Rows with no Order are skipped when matching by NormetorOrderId.
			var found = serchList.Select( (ord, idx) => new
			{
				ord, idx
			} ).FirstOrDefault( x => x.ord != null && x.ord.NormetorOrderId.Equals( order.NormetorOrderId ) );

			return found?.idx;
		}

		/// <summary>
		/// List counterpart of the overload above: it finds the first item whose order id matches,
		/// then takes its position with IndexOf.
		/// </summary>
		int? FindOrderIndex( ItemsList<OrderItem> serchList, Order order )
		{
			OrderItem found = serchList.Find(x => x.Order != null && x.Order.NormetorOrderId.Equals(order.NormetorOrderId));
			return found != null ? (int?)serchList.IndexOf(found) : null;
		}

		/// <summary>
		/// Stores the properties so later subscribers get them directly, then applies them to every
		/// loaded row with an equal symbol, skipping the placeholder.
		/// </summary>
		public void OnSymbolProperties( Symbol symbolData, SymbolProperties symbolProperties )
		{
			void UpdateOrderList( ItemsList<OrderItem> list )
			{
				for( int i = 0; i < list.Count; ++i )
				{
					var item = list[i];

					if( ! ( item is OrderItemMoreButton ) && item.Symbol != null && item.Symbol.isEqualsSymbol( symbolData ) )
					{
						item.UpdateSymbolProperties( symbolProperties );
					}
				}
			}

			lock( _ordersLock )
			{
				_properties.InsertSymbolProperties( symbolData, symbolProperties );
				UpdateOrderList( Orders );
			}
		}

		#region IDataReceiver
		/// <summary>
		/// The remaining receiver callbacks are empty; only OnSymbolProperties acts on subscription
		/// data.
		/// </summary>
		public void OnSessionChanged( DateTime date )
		{
		}

		public void OnRecord( ref Record record )
		{
		}

		public void OnCurrentState( ref CurrentState currentState )
		{
		}

		public void OnOffersLine( ref OffersLines offersLines )
		{
		}

		public void OnSynchroniaztion( Synchronization synchronization )
		{
		}

		public void OnSynchronizationStep( int step )
		{
		}

		public void OnLastTransaction( LastTransaction[] transactions )
		{
		}

		public void OnHistory( History history )
		{
		}

		public void OnDataOperations( DataOperations historyOperations )
		{
		}
		#endregion
	}
}

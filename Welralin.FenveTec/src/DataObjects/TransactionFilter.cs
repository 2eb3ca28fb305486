/*
 * Holds the criteria for filtering the transactions list: order number, side, symbol, market,
 * quote currency and settlement currency. Each criterion is a DataItem that pairs the chosen value
 * with a filter button, and the public setters keep the button caption in step with the value.
 * Popups set values while the panel is open, ToggleFilterVisible snapshots on open and restores on
 * close, and AcceptFilter publishes the result to Parent.UpdateFilter. The controller then asks
 * IsValidExecutionReport and IsValidSymbol whether each row passes. Request mode, started by
 * SetRequestFilter, fixes the order number and disables every other button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.DataObjects;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using ChoosePopupController = Welralin.CommonUi.Controllers.ChoosePopupController;

namespace Welralin.FenveTec.DataObjects
{
	public class TransactionFilter : FilterViewModelBase
	{
		private TransactionsController Parent { get; }

		public string FilterOrder
		{
			get => _filterOrder.Value;
			private set
			{
				_filterOrder.Value = value;

				// A null or empty order number counts as no filter, so the button shows its
				// default caption instead of a blank.
				_filterOrder.ValueDesc.StringValue = string.IsNullOrEmpty(value) ? _filterOrder.DefaultValueDesc : value;
			}
		}

		public Market FilterMarket
		{
			get => _filterMarket.Value;
			private set
			{
				_filterMarket.Value = value;

				_filterMarket.ValueDesc.StringValue = value?.ShortName ?? _filterSettCurr.DefaultValueDesc;
			}
		}

		public OrderSide.SideValue FilterOrderSide
		{
			get => _filterOrderSide.Value;
			private set
			{
				_filterOrderSide.Value = value;

				// A side value of -1 means any side; every other value shows the Sell text unless
				// it equals Buy.
				var side = (int)value == -1
					? _filterOrderSide.DefaultValueDesc
					: _filterOrderSide.Value == OrderSide.SideValue.Buy
						? AppDictionary.Instance[":FilterSideBuy"]
						: AppDictionary.Instance[":FilterSideSell"];

				_filterOrderSide.ValueDesc.StringValue = side;
			}
		}

		public Currency FilterSettCurr
		{
			get => _filterSettCurr.Value;
			private set
			{
				_filterSettCurr.Value = value;

				_filterSettCurr.ValueDesc.StringValue = value?.ValueDesc ?? _filterSettCurr.DefaultValueDesc;
			}
		}

		public Currency FilterQuoteCurr
		{
			get => _filterQuoteCurr.Value;
			private set
			{
				_filterQuoteCurr.Value = value;

				_filterQuoteCurr.ValueDesc.StringValue = value?.ValueDesc ?? _filterQuoteCurr.DefaultValueDesc;
			}
		}

		public Symbol FilterSymbol
		{
			get => _filterSymbol.Value;
			private set
			{
				_filterSymbol.Value = value;

				// For a symbol whose market passes SymbolsTools.IsFromGpw the long name is shown;
				// other symbols show the short name.
				_filterSymbol.ValueDesc.StringValue = value != null
					? SymbolsTools.IsFromGpw(value.Market)
						? value.LongName
						: value.ShortName
					: _filterSymbol.DefaultValueDesc;
			}
		}

		/// <summary>
		/// Caches the last multi-currency result so that UpdateItemsEnabled can recompute
		/// enablement without querying the service again.
		/// </summary>
		private bool _isMultiCurrencyAccount;
		/// <summary>
		/// While true, the market and currency buttons stay disabled, and the flag is passed on to
		/// Parent.UpdateFilter.
		/// </summary>
		private bool _isRequestFilter;

		private DataItem<string> _filterOrder;
		private DataItem<Market> _filterMarket;
		private DataItem<Currency> _filterSettCurr;
		private DataItem<Currency> _filterQuoteCurr;
		private DataItem<Symbol> _filterSymbol;
		private DataItem<OrderSide.SideValue> _filterOrderSide;

		/// <summary>
		/// Snapshot taken when the panel opens; null after ClearFilter or SetRequestFilter, so a
		/// later close has nothing to restore.
		/// </summary>
		private Data _prevData;

		public TransactionFilter(TransactionsController parent)
		{
			Parent = parent;

			RegisterMiddleButtons();
		}

		public override void ToggleFilterVisible()
		{
			IsFilterExpanded.Value = !IsFilterExpanded.Value;

			if (IsFilterExpanded.Value)
			{
				// Closing through this toggle restores these values via the setters, so edits made
				// without AcceptFilter are discarded and captions refresh. AcceptFilter collapses
				// the panel directly and keeps the edits.
				_prevData = new Data
				{
					Order = _filterOrder.Value,
					Market = _filterMarket.Value,
					SettCurr = _filterSettCurr.Value,
					QuoteCurr = _filterQuoteCurr.Value,
					Symbol = _filterSymbol.Value,
					Side = _filterOrderSide.Value
				};

				// The account check runs again on each opening because the broker account list may
				// have changed.
				UpdateMultiCurrencyAccountVisible();
			}
			else if (_prevData != null)
			{
				FilterOrder = _prevData.Order;
				FilterMarket = _prevData.Market;
				FilterSettCurr = _prevData.SettCurr;
				FilterQuoteCurr = _prevData.QuoteCurr;
				FilterSymbol = _prevData.Symbol;
				FilterOrderSide = _prevData.Side;
			}
		}

		public override void AcceptFilter()
		{
			IsFilterExpanded.Value = false;

			IsFilterSelected.Value = AnyFilterIsActive();

			FilterSelectedCaption.StringValue = PrepareFilterCaption();

			Parent.UpdateFilter(_isRequestFilter);
		}

		public override void ClearFilter()
		{
			// Request mode is reset before ClearValues and UpdateItemsEnabled, so enablement is
			// recomputed as in normal mode.
			_isRequestFilter = false;
			_prevData = null;

			IsFilterSelected.Value = false;

			FilterSelectedCaption.StringValue = string.Empty;

			ClearValues();

			UpdateItemsEnabled();

			Parent.UpdateFilter(_isRequestFilter);
		}

		public bool IsValidExecutionReport(OrderExecutionReport report)
		{
			// With no filter accepted, every report passes.
			if (!IsFilterSelected.Value)
				return true;


			// Because && binds tighter than ||, each clause is one criterion, skipped when unset:
			// exact order-number match, a side other than -1, and market equality.
			if (!string.IsNullOrEmpty(FilterOrder) && !report.TransOrderNumber.Equals(FilterOrder) ||
				(int)FilterOrderSide != -1 && report.OrderSide.Value != FilterOrderSide ||
				FilterMarket != null && !FilterMarket.Equals(report.Market))
				return false;

			// Currencies are tested only while their buttons are enabled. A report without a
			// currency compares as Currency.ValueType.NULL, so a chosen currency rejects it.
			if (_filterSettCurr.IsEnabled.Value && FilterSettCurr != null && FilterSettCurr.Value != (report.SettlementCurrency?.Value ?? Currency.ValueType.NULL) ||
				_filterQuoteCurr.IsEnabled.Value && FilterQuoteCurr != null && FilterQuoteCurr.Value != (report.QuoteCurrency?.Value ?? Currency.ValueType.NULL))
				return false;

			return true;
		}

		public bool IsValidSymbol(Symbol symbol)
		{
			if (!IsFilterSelected.Value)
				return true;

			// Only the symbol is checked here; a null symbol filter accepts every symbol.
			return FilterSymbol == null || FilterSymbol.Equals(symbol);
		}

		public void SetRequestFilter(string orderNumber)
		{
			ClearValues();

			_isRequestFilter = true;
			_prevData = null;

			// Every button except the order button is disabled, which is why _filterOrder.Item
			// must be in ButtonItems.
			ButtonItems.ForEach(item =>
			{
				if (item != _filterOrder.Item)
					item.IsEnabled.Value = false;
			});

			FilterOrder = orderNumber;
			IsFilterSelected.Value = true;
			FilterSelectedCaption.StringValue = PrepareFilterCaption();
		}

		public void UpdateMultiCurrencyAccountVisible()
		{
			// The account counts as multi-currency if any broker account returned by the provider
			// has IsMulticurrencyAccount set.
			var isMultiCurrencyAccount = Services.Get<NorsavanServiceProvider>()
													.GetSpecificBrokerAccount(account => account.IsMulticurrencyAccount) != null;

			SetEnabledMarketCurrency(isMultiCurrencyAccount);
		}

		private void UpdateItemsEnabled()
		{
			ButtonItems.ForEach(item =>
			{
				item.IsEnabled.Value = true;
			});

			SetEnabledMarketCurrency(_isMultiCurrencyAccount);
		}

		private void SetEnabledMarketCurrency(bool isMultiCurrencyAccount)
		{
			_isMultiCurrencyAccount = isMultiCurrencyAccount;

			_filterQuoteCurr.IsEnabled.Value = (_isRequestFilter == false) && _isMultiCurrencyAccount;
			_filterSettCurr.IsEnabled.Value = (_isRequestFilter == false) && _isMultiCurrencyAccount;
			// Market is also locked while a symbol is chosen, because OnPopupSymbol sets the
			// market from that symbol.
			_filterMarket.IsEnabled.Value = (_isRequestFilter == false) && (FilterSymbol == null) && _isMultiCurrencyAccount;
		}

		private string PrepareFilterCaption()
		{
			List<string> captions = new List<string>();

			if (!string.IsNullOrEmpty(FilterOrder))
				captions.Add(FilterOrder);

			// The caption uses the short side texts, unlike the button caption, which uses the
			// full ones.
			if ((int)FilterOrderSide != -1)
				captions.Add(FilterOrderSide == OrderSide.SideValue.Sell ? AppDictionary.Instance[":FilterSideS"] : AppDictionary.Instance[":FilterSideB"]);

			if (FilterSymbol != null)
				captions.Add(FilterSymbol.ShortName);

			if (FilterMarket != null)
				captions.Add(FilterMarket.ShortName);

			// Currencies appear in the caption under the same enablement condition that
			// IsValidExecutionReport applies.
			if (_filterQuoteCurr.IsEnabled.Value && FilterQuoteCurr != null)
				captions.Add(AppDictionary.Instance[":FilterQuoteCurrCaption"] + " " + FilterQuoteCurr.ValueDesc);

			if (_filterSettCurr.IsEnabled.Value && FilterSettCurr != null)
				captions.Add(AppDictionary.Instance[":FilterSettCurrCaption"] + " " + FilterSettCurr.ValueDesc);

			return captions.FormatCaptionFilter();
		}

		private void RegisterMiddleButtons()
		{
			_filterOrder = new DataItem<string>(AppDictionary.Instance[":FilterOrder"], AppDictionary.Instance[":FilterAnyChooseE"], OnPopupOrders);

			_filterMarket = new DataItem<Market>(AppDictionary.Instance[":FilterMarket"], AppDictionary.Instance[":FilterAnyChooseA"], OnPopupMarket);

			_filterOrderSide = new DataItem<OrderSide.SideValue>(AppDictionary.Instance[":FilterSide"], AppDictionary.Instance[":FilterAnyChooseA"], OnPopupSide);

			_filterQuoteCurr = new DataItem<Currency>(AppDictionary.Instance[":FilterQuoteCurr"], AppDictionary.Instance[":FilterAnyChooseA"], OnPopupQuoteCurr);

			_filterSettCurr = new DataItem<Currency>(AppDictionary.Instance[":FilterSettCurr"], AppDictionary.Instance[":FilterAnyChooseA"], OnPopupSettCurr);

			_filterSymbol = new DataItem<Symbol>(AppDictionary.Instance[":FilterSymbol"], AppDictionary.Instance[":FilterAnyChoose"], OnPopupSymbol);

			// Assigned through the DataItem rather than FilterOrderSide, so the default caption
			// given to the constructor is left untouched.
			_filterOrderSide.Value = (OrderSide.SideValue)(-1);

			ButtonItems.Add(_filterOrderSide.Item);
			ButtonItems.Add(_filterSymbol.Item);
			ButtonItems.Add(_filterMarket.Item);
			ButtonItems.Add(_filterQuoteCurr.Item);
			ButtonItems.Add(_filterSettCurr.Item);
			ButtonItems.Add(_filterOrder.Item);
		}

		private bool AnyFilterIsActive()
		{
			// The side is active only when it is not the -1 sentinel, matching the test in
			// IsValidExecutionReport.
			return FilterOrder != null || FilterMarket != null || FilterSettCurr != null ||
				FilterQuoteCurr != null || FilterSymbol != null || (int)FilterOrderSide != -1;
		}

		private void ClearValues()
		{
			FilterOrder = null;
			FilterMarket = null;
			FilterSettCurr = null;
			FilterQuoteCurr = null;
			FilterSymbol = null;
			FilterOrderSide = (OrderSide.SideValue) (-1);
		}

		private void OnPopupOrders(UiView sender)
		{
			// The leading null item is the "any" choice; picking it clears the order filter.
			var items = new List<ChoosePopupController.Item>
			{
				new ChoosePopupController.DefaultItem(null, _filterOrder.DefaultValueDesc)
			};

			var sortOrders = Parent.GetAvailableOrders();
			if (sortOrders != null && sortOrders.Count > 0)
			{
				foreach (var order in sortOrders)
				{
					items.Add(new ChoosePopupController.DefaultItem(order, order));
				}
			}

			ChooseOption.ShowPopup(items, sender, chooseItem =>
			{
				FilterOrder = chooseItem as string;

				// Clearing the order number while in request mode leaves request mode, and
				// UpdateItemsEnabled re-enables the other buttons.
				if (string.IsNullOrEmpty(FilterOrder) && _isRequestFilter)
				{
					_isRequestFilter = false;
					UpdateItemsEnabled();
				}

			});
		}

		private void OnPopupSide(UiView sender)
		{
			ChooseOption.ShowPopup(NorsavanDataHelper.PopupOrderSideItems, sender, (chooseItem) =>
			{
				FilterOrderSide = (OrderSide.SideValue) chooseItem;
			});
		}


		private void OnPopupSymbol(UiView sender)
		{
			var symbols = Parent.GetAvailableSymbols();
			if (symbols != null && symbols.Count > 0)
			{
				// With symbols available, the asset chooser is used. A pick sets the market from
				// the symbol, and the second callback clears both. Either way, UpdateItemsEnabled
				// then re-locks or unlocks the market button.
				ChooseAssetControllerFilter.Show(Side.Right, symbol =>
				{
					FilterSymbol = symbol;
					FilterMarket = symbol?.Market;

					UpdateItemsEnabled();
				}, () =>
				{
					FilterSymbol = null;
					FilterMarket = null;
					UpdateItemsEnabled();
					
				}, symbols);

			}
			else
			{
				// With no symbols, the popup offers only the "any" item, so the only possible
				// result is clearing the symbol.
				var items = new List<ChoosePopupController.Item>
				{
					new ChoosePopupController.DefaultItem(null, _filterSymbol.DefaultValueDesc)
				};

				ChooseOption.ShowPopup(items, sender, chooseItem =>
				{
					FilterSymbol = chooseItem as Symbol;
					UpdateItemsEnabled();
				});
			}
		}


		private void OnPopupMarket(UiView sender)
		{
			var list = new List<ChoosePopupController.Item>
			{
				new ChoosePopupController.DefaultItem(null, _filterMarket.DefaultValueDesc)
			};

			list.AddRange(Parent.GetAvailableMarkets()
							.OrderBy(x => x.ShortName)
							.Select(market => new ChoosePopupController.DefaultItem(market, market.ShortName)));

			ChooseOption.ShowPopup(list, sender, (chooseItem) =>
			{
				// Anything other than a Market, including the null default item, clears the market
				// filter.
				if (chooseItem != null && chooseItem is Market)
				{
					FilterMarket = chooseItem as Market;
				}
				else
				{
					FilterMarket = null;
				}
			});
		}


		private void OnPopupSettCurr(UiView sender)
		{
			var currencyList = Parent.GetAvailableSettCurrencies();

			ChooseOption.ShowPopup(GetCurrencyList(currencyList, _filterSettCurr.DefaultValueDesc), sender, (chooseItem =>
			{
				FilterSettCurr = chooseItem as Currency;
			}));
		}

		private void OnPopupQuoteCurr(UiView sender)
		{
			var currencyList = Parent.GetAvailableQuoteCurrencies();

			ChooseOption.ShowPopup(GetCurrencyList(currencyList, _filterQuoteCurr.DefaultValueDesc), sender, (chooseItem =>
			{
				FilterQuoteCurr = chooseItem as Currency;
			}));
		}


		/// <summary>
		/// Builds a popup list with a null "any" item first, followed by one item per currency
		/// captioned by ValueDesc. A null or empty list yields only the "any" item.
		/// </summary>
		private List<ChoosePopupController.Item> GetCurrencyList(List<Currency> currencyList, string DefaultValueDesc)
		{
			var items = new List<ChoosePopupController.Item>
			{
				new ChoosePopupController.DefaultItem(null, DefaultValueDesc)
			};

			if (currencyList != null && currencyList.Count > 0)
			{
				foreach (var currency in currencyList)
				{
					items.Add(new ChoosePopupController.DefaultItem(currency, currency.ValueDesc));
				}
			}

			return items;
		}



		/// <summary>
		/// Stores the value itself, while enablement and caption live on the FilterButtonItem.
		/// Setting Value directly does not update the caption; only the outer property setters do.
		/// </summary>
		public class DataItem<T>
		{
			public T Value { get; set; }

			public FilterButtonItem Item { get; }

			public SharedValue<bool> IsEnabled => Item.IsEnabled;

			public SharedString ValueDesc => Item.ValueDesc;

			public string DefaultValueDesc => Item.DefaultValueDesc;

			public DataItem(string labelDesc, string DefaultValueDesc, FilterItemBase.OnButtonClickDelegate onValueButtonClick)
			{
				Item = new FilterButtonItem(labelDesc, DefaultValueDesc, onValueButtonClick);
			}

		}

		/// <summary>
		/// Plain copy of all six criteria, used by ToggleFilterVisible to roll back edits when the
		/// panel is closed without accepting.
		/// </summary>
		public class Data
		{
			public string Order { get; set; }
			public Market Market { get; set; }
			public Currency SettCurr { get; set; }
			public Currency QuoteCurr { get; set; }
			public Symbol Symbol { get; set; }
			public OrderSide.SideValue Side { get; set; }
		}
	}
}

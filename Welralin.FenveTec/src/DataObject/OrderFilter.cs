/*
 * Keeps the order list's filter: side, symbol, status, market, quote currency and settlement
 * currency, plus the display strings and active flags the UI binds to. Each On handler writes one
 * criterion into the current container, refreshes that criterion's strings, marks the filter
 * modified and recomputes the flags through UpdateFilter. CheckAgainstCurrentFilter tests an order
 * against every set criterion. PushFilter snapshots the current criteria and PopFilter restores
 * them and rebuilds every string, so edits can be backed out. The modified flag is reset only by
 * ClearFilterModified.
 */
using System;
using System.Collections.Generic;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Binding;
using ElteVex.Enums;
using EvroMex;
using ElteVex.Provider;
using ElteVex.EnumTools;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi;
using Welralin.FenveTec.DataObjects;
using ElteVex;

namespace Welralin.FenveTec.DataObject
{
    public class OrderFilter
    {
        /// <summary>
        /// Display text for each criterion, set to a localized "any" entry when that criterion is
        /// unset.
        /// </summary>
        public readonly SharedString FilterSymbol = new SharedString();
        public readonly SharedString FilterStatus = new SharedString();
        public readonly SharedString FilterMarket = new SharedString();
        public readonly SharedString FilterQuoteCurrency = new SharedString();
        public readonly SharedString FilterSettlCurrency = new SharedString();
        public readonly SharedString FilterDirection = new SharedString();

        /// <summary>
        /// Short forms used by GetFilterDescriptionList; the Update methods set them to empty when
        /// the criterion is unset.
        /// </summary>
        public string FilterSymbolShort = string.Empty;
        public string FilterDirectionShort = string.Empty;

        /// <summary>
        /// Mirror which criteria are set; they change only when UpdateFilter runs.
        /// </summary>
        public readonly SharedValue<bool> FilterDirectionActive = new SharedValue<bool>(false);
        public readonly SharedValue<bool> FilterSymbolActive = new SharedValue<bool>(false);
        public readonly SharedValue<bool> FilterStatusActive = new SharedValue<bool>(false);
        public readonly SharedValue<bool> FilterMarketActive = new SharedValue<bool>(false);
        public readonly SharedValue<bool> FilterQuoteActive = new SharedValue<bool>(false);
        public readonly SharedValue<bool> FilterSettlActive = new SharedValue<bool>(false);

        /// <summary>
        /// True when at least one criterion is set; while false, CheckAgainstCurrentFilter passes
        /// every order.
        /// </summary>
        public readonly SharedValue<bool> IsFilterSelected = new SharedValue<bool>();

        /// <summary>
        /// Orders are checked against _currentFilter; _pushFilter only holds the snapshot that
        /// PopFilter restores.
        /// </summary>
        readonly OrderFilterContainer _currentFilter = new OrderFilterContainer();
        readonly OrderFilterContainer _pushFilter = new OrderFilterContainer();

        /// <summary>
        /// Set by ResetFilter and every handler, but not by PushFilter or PopFilter.
        /// </summary>
        bool _isFilterModified = false;
        public bool IsFilterModified
        {
            get
            {
                return _isFilterModified;
            }
        }

        /// <summary>
        /// Null means either side is accepted.
        /// </summary>
        public bool? CurrentDirectionFilter
        {
            get { return _currentFilter.FilterBuy; }
        }

        public Symbol CurrentSymbolFilter
        {
            get { return _currentFilter.FilterSymbol; }
        }

        public OrderStatus CurrentOrderStatusFilter
        {
            get { return _currentFilter.FilterStatus; }
        }

        public Market CurrentMarketFilter
        {
            get { return _currentFilter.FilterMarket; }
        }

        public Currency CurrentQuoteFilter
        {
            get { return _currentFilter.FilterQuote; }
        }

        public Currency CurrentSettlementFilter
        {
            get { return _currentFilter.FilterSettl; }
        }

        /// <summary>
        /// Both containers are cleared, so a later PopFilter also restores the empty filter. The
        /// strings are written directly, with the same "any" entries the Update methods use for
        /// unset criteria.
        /// </summary>
        public void ResetFilter()
        {
            _currentFilter.ResetFilter();
            _pushFilter.ResetFilter();

            FilterSymbol.StringValue =			AppDictionary.Instance[":OrdersContentFilterAny"];
            FilterStatus.StringValue =			AppDictionary.Instance[":OrdersContentFilterAny"];
            FilterMarket.StringValue =			AppDictionary.Instance[":OrdersContentFilterAnyF"];
            FilterQuoteCurrency.StringValue =	AppDictionary.Instance[":OrdersContentFilterAnyF"];
            FilterSettlCurrency.StringValue =	AppDictionary.Instance[":OrdersContentFilterAnyF"];
            FilterDirection.StringValue =		AppDictionary.Instance[":OrdersContentFilterAnyF"];

            _isFilterModified = true;
            UpdateFilter();
        }

        public void ClearFilterModified()
        {
            _isFilterModified = false;
        }

        /// <summary>
        /// Checks run side, symbol, status, market, quote, settlement, and the first mismatch
        /// returns false. With Buy and a symbol set, a sell order fails at the side check before
        /// its symbol is compared. The more and show-all button entries pass whatever the filter.
        /// </summary>
        public bool CheckAgainstCurrentFilter(OrderItem order)
        {
            if(!IsFilterSelected.Value)
                return true;

            if (order is OrderItemMoreButton)
                return true;

            if (order is OrderItemShowAllButton)
                return true;

            if (_currentFilter.FilterBuy.HasValue)
            {
                if (order.OrderBuy != _currentFilter.FilterBuy.Value) 
                    return false;
            }

            if (_currentFilter.FilterSymbol != null)
            {
                if (!order.Symbol.isEqualsSymbol(_currentFilter.FilterSymbol)) 
                    return false;
            }

            if (_currentFilter.FilterStatus != null)
            {
                // Status matches when the order's status Value equals the filter's Value.
                if (!order.Order.OrderStatus.Value.Equals(_currentFilter.FilterStatus.Value)) 
                    return false;
            }

            if (_currentFilter.FilterMarket != null)
            {
                if (!order.Symbol.Market.Equals(_currentFilter.FilterMarket)) 
                    return false;
            }

            if (_currentFilter.FilterQuote != null)
            {
                if (!order.Order.QuoteCurrency.Equals(_currentFilter.FilterQuote)) 
                    return false;
            }

            if (_currentFilter.FilterSettl != null)
            {
                if (!order.Order.SettlementCurrency.Equals(_currentFilter.FilterSettl)) 
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies references field by field and changes no display string or flag.
        /// </summary>
        public void PushFilter()
        {
            _pushFilter.SetFilter(_currentFilter);
        }

        /// <summary>
        /// Every string is rebuilt because any criterion may differ from the snapshot; the flags
        /// are then recomputed.
        /// </summary>
        public void PopFilter()
        {
            _currentFilter.SetFilter(_pushFilter);

            UpdateDirectionString();
            UpdateSymbolString();
            UpdateStatusString();
            UpdateMarketString();
            UpdateQuoteCurrencyString();
            UpdateSettlementCurrencyString();

            UpdateFilter();
        }

        #region handler

        /// <summary>
        /// Any clears the side; None leaves the current side as it is but still marks the filter
        /// modified and refreshes it.
        /// </summary>
        public void OnDirection(OrderSide.SideValue value)
        {
            switch (value)
            {
                case OrderSide.SideValue.Any:
                    _currentFilter.FilterBuy = null;
                    break;
                case OrderSide.SideValue.None:
                    break;
                case OrderSide.SideValue.Buy:
                    _currentFilter.FilterBuy = true;
                    break;
                case OrderSide.SideValue.Sell:
                    _currentFilter.FilterBuy = false;
                    break;
            }

            UpdateDirectionString();

            _isFilterModified = true;
            UpdateFilter();
        }

        /// <summary>
        /// Any id that is not a Symbol, including null, clears the symbol criterion; the status,
        /// market and currency handlers below follow the same rule.
        /// </summary>
        public void OnSymbol(object id)
        {
            Symbol s = id as Symbol;
            if(s != null)
            {
                _currentFilter.FilterSymbol = s;
            }
            else
            {
                _currentFilter.FilterSymbol = null;
            }

            UpdateSymbolString();

            _isFilterModified = true;
            UpdateFilter();
        }

        public void OnStatus(object id)
        {
            var orderStatus = id as OrderStatus;
            if (orderStatus != null)
            {
                _currentFilter.FilterStatus = orderStatus;
            }
            else
            {
                _currentFilter.FilterStatus = null;
            }

            UpdateStatusString();

            _isFilterModified = true;
            UpdateFilter();
        }

        public void OnMarket(object id)
        {
            Market market = id as Market;

            if (market != null)
            {
                _currentFilter.FilterMarket = market;
            }
            else
            {
                _currentFilter.FilterMarket = null;
            }

            UpdateMarketString();

            _isFilterModified = true;
            UpdateFilter();
        }

        public void OnQuoteCurrency(object id)
        {
            
            Currency quote = id as Currency;

            if (quote != null)
                _currentFilter.FilterQuote = quote;
            else
                _currentFilter.FilterQuote = null;

            UpdateQuoteCurrencyString();

            _isFilterModified = true;
            UpdateFilter();
        }

        public void OnSettlementCurrency(object id)
        {
            Currency settl = id as Currency;

            if (settl != null)
            {
                _currentFilter.FilterSettl = settl;
                FilterSettlCurrency.StringValue = settl.ValueDesc;
            }
            else
            {
                _currentFilter.FilterSettl = null;
                FilterSettlCurrency.StringValue = AppDictionary.Instance[":OrdersContentFilterAnyF"];
            }

            UpdateSettlementCurrencyString();

            _isFilterModified = true;
            UpdateFilter();
        }

        #endregion

        /// <summary>
        /// Returns an empty list when no criterion is set. Otherwise the order is status, side,
        /// symbol, market, quote, settlement, with the currency entries prefixed by their captions;
        /// a status plus Buy filter yields the status label, then the short buy text.
        /// </summary>
        public List<string> GetFilterDescriptionList()
        {
            var result = new List<string>();

            if (IsFilterSelected.Value)
            {
                if (FilterStatusActive.Value)   result.Add(FilterStatus.StringValue);
                if (FilterDirectionActive.Value)    result.Add(FilterDirectionShort);
                if (FilterSymbolActive.Value)       result.Add(FilterSymbolShort);
                if (FilterMarketActive.Value)       result.Add(FilterMarket.StringValue);
                if (FilterQuoteActive.Value)        result.Add(AppDictionary.Instance[":FilterQuoteCurrCaption"] + " " + FilterQuoteCurrency.StringValue);
                if (FilterSettlActive.Value)        result.Add(AppDictionary.Instance[":FilterSettCurrCaption"] + " " + FilterSettlCurrency.StringValue);
            }
            return result;
        }

        /// <summary>
        /// Writes both the long text bound to the UI and the short text used in the description
        /// list.
        /// </summary>
        void UpdateDirectionString()
        {
            if (_currentFilter.FilterBuy.HasValue)
            {
                FilterDirection.StringValue = _currentFilter.FilterBuy.Value ? AppDictionary.Instance[":OrdersContentFilterSideBuy"] : AppDictionary.Instance[":OrdersContentFilterSideSell"];
                FilterDirectionShort = _currentFilter.FilterBuy.Value ? AppDictionary.Instance[":OrdersContentFilterSideBuyShort"] : AppDictionary.Instance[":OrdersContentFilterSideSellShort"];
            }
            else
            {
                FilterDirection.StringValue = AppDictionary.Instance[":OrdersContentFilterAnyF"];
                FilterDirectionShort = string.Empty;
            }
        }

        void UpdateSymbolString()
        {
            if (_currentFilter.FilterSymbol != null)
            {
                // When SymbolsTools.IsFromGpw is true for the symbol's market the long name is
                // shown, otherwise the short name; the short field always gets the short name.
                FilterSymbol.StringValue = SymbolsTools.IsFromGpw(_currentFilter.FilterSymbol.Market) ? _currentFilter.FilterSymbol.LongName : _currentFilter.FilterSymbol.ShortName;
                FilterSymbolShort = _currentFilter.FilterSymbol.ShortName;
            }
            else
            {
                FilterSymbol.StringValue = AppDictionary.Instance[":OrdersContentFilterAny"];
                FilterSymbolShort = string.Empty;
            }
        }

        void UpdateStatusString()
        {
            if (_currentFilter.FilterStatus != null)
            {
                FilterStatus.StringValue = _currentFilter.FilterStatus.Label();
            }
            else
            {
                FilterStatus.StringValue = AppDictionary.Instance[":OrdersContentFilterAny"];
            }
        }

        void UpdateMarketString()
        {
            if (_currentFilter.FilterMarket != null)
            {
                FilterMarket.StringValue = _currentFilter.FilterMarket.ShortName;
            }
            else
            {
                FilterMarket.StringValue = AppDictionary.Instance[":OrdersContentFilterAnyF"];
            }
        }

        void UpdateQuoteCurrencyString()
        {
            if (_currentFilter.FilterQuote != null)
            {
                FilterQuoteCurrency.StringValue = _currentFilter.FilterQuote.ValueDesc;
            }
            else
            {
                FilterQuoteCurrency.StringValue = AppDictionary.Instance[":OrdersContentFilterAnyF"];
            }
        }

        void UpdateSettlementCurrencyString()
        {
            if (_currentFilter.FilterSettl != null)
            {
                FilterSettlCurrency.StringValue = _currentFilter.FilterSettl.ValueDesc;
            }
            else
            {
                FilterSettlCurrency.StringValue = AppDictionary.Instance[":OrdersContentFilterAnyF"];
            }
        }

        /// <summary>
        /// Must run after any change to _currentFilter, or the bound flags and IsFilterSelected
        /// show the old state.
        /// </summary>
        protected void UpdateFilter()
        {
            FilterDirectionActive.Value = _currentFilter.FilterBuy.HasValue;
            FilterSymbolActive.Value = _currentFilter.FilterSymbol != null;
            FilterStatusActive.Value = _currentFilter.FilterStatus != null;
            FilterMarketActive.Value = _currentFilter.FilterMarket != null;
            FilterQuoteActive.Value = _currentFilter.FilterQuote != null;
            FilterSettlActive.Value = _currentFilter.FilterSettl != null;

            IsFilterSelected.Value = _currentFilter.IsFilterSelected;
        }
    }

    /// <summary>
    /// Plain holder for the criteria; a null field, or FilterBuy without a value, means that
    /// criterion is unset.
    /// </summary>
    internal class OrderFilterContainer
    {
        public bool? FilterBuy;
        public Symbol FilterSymbol;
        public OrderStatus FilterStatus;
        public Market FilterMarket;
        public Currency FilterQuote;
        public Currency FilterSettl;

        public bool IsFilterSelected
        {
            get
            {
                return
                    FilterBuy.HasValue ||
                    FilterSymbol != null ||
                    FilterStatus != null ||
                    FilterMarket != null ||
                    FilterQuote != null ||
                    FilterSettl != null;
            }
        }

        /// <summary>
        /// Copies references, so both containers share the same Symbol, status, market and currency
        /// objects.
        /// </summary>
        public void SetFilter(OrderFilterContainer filter)
        {
            this.FilterBuy = filter.FilterBuy;
            this.FilterSymbol = filter.FilterSymbol;
            this.FilterStatus = filter.FilterStatus;
            this.FilterMarket = filter.FilterMarket;
            this.FilterQuote = filter.FilterQuote;
            this.FilterSettl = filter.FilterSettl;
        }

        public void ResetFilter()
        {
            this.FilterBuy = null;
            this.FilterSymbol = null;
            this.FilterStatus = null;
            this.FilterMarket = null;
            this.FilterQuote = null;
            this.FilterSettl = null;
        }
    }
}

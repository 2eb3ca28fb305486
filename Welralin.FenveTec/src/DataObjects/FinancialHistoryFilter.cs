/*
 * Holds the editable state of a history filter panel (currency, operation type and a date range)
 * and copies each value into the display text of its filter button through the property setters.
 * The buttons are registered first in the constructor because every setter writes into them.
 * Opening the panel takes a snapshot of the current values, and closing it by toggle restores that
 * snapshot. Accepting marks the filter as selected, rebuilds the caption and notifies the parent
 * controller. Clearing resets the values to the range passed to the constructor and also notifies
 * the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.DataObjects
{
    public class FinancialHistoryFilter : FilterViewModelBase
    {
        #region private fields ....

        /// <summary>
        /// Set once the panel has been opened by ShowIfNeed, so that method expands it at most once
        /// during this object's lifetime.
        /// </summary>
        private bool _showIfNeed = false;
        private Currency _filterCurrency;
        private EvroMex.OperationType _filterOperations;
        private DateRange _defaultDateRange;
        /// <summary>
        /// The Now values are only read by RegisterButtons, which writes the initial date texts
        /// before the constructor replaces both dates with its own range.
        /// </summary>
        private DateRange _filterDateRange = new DateRange { From = DateTime.Now, To = DateTime.Now };
        /// <summary>
        /// Remembers the last enabled state of the currency button, so UpdateItemsEnabled can
        /// enable the other buttons without turning currency back on when it was switched off.
        /// </summary>
        private bool _currencyIsEnabled = true;
        /// <summary>
        /// Snapshot taken when the panel opens. ClearFilter sets it to null so that a later
        /// toggle-close keeps the cleared values instead of bringing the old ones back.
        /// </summary>
        private Data _prevData;

        private readonly EvroMex.OperationType.OperationTypeValue _defaultOperationValue = EvroMex.OperationType.OperationTypeValue.All;//Z211 DEFAULT_OPERATION

        private FilterButtonItem _currencyItem;
        private FilterButtonItem _operationsItem;
        private FilterDateFromToItem _dateRangeItem;

        #endregion

        #region public properties ....

        private Controllers.FinancialHistoryController Parent { get; }

        public Currency FilterCurrency
        {
            get => _filterCurrency;
            private set
            {
                _filterCurrency = value;
                // A null currency shows the button's default text, which is how the "any currency"
                // choice appears.
                _currencyItem.ValueDesc.StringValue = value?.ValueDesc ?? _currencyItem.DefaultValueDesc;
            }
        }

        public EvroMex.OperationType FilterOperations
        {
            get => _filterOperations;
            private set
            {
                // A null operation falls back to the default value, and the button shows a short
                // label only for a non-default choice.
                _filterOperations = value ?? _defaultOperationValue;
                _operationsItem.ValueDesc.StringValue = _filterOperations.Value != _defaultOperationValue ? EvroMex.OperationType.AsShortLabel(value.Value) : _operationsItem.DefaultValueDesc;
            }
        }

        public DateTime FilterDateFrom
        {
            get => _filterDateRange.From;
            private set
            {
                // Only the date popups keep From not later than To; this setter does not check the
                // order itself.
                _filterDateRange.From = value;
                _dateRangeItem.DateFromDesc.StringValue = DateTimeHelper.FormatShortDate(value, false);
            }
        }

        public DateTime FilterDateTo
        {
            get => _filterDateRange.To;
            private set
            {
                _filterDateRange.To = value;
                _dateRangeItem.DateToDesc.StringValue = DateTimeHelper.FormatShortDate(value, false);
            }
        }

        public bool IsAnyFilter => IsFilterSelected.Value;

        #endregion

        #region constructors ....

        public FinancialHistoryFilter(Controllers.FinancialHistoryController parent, DateTime from, DateTime to)
        {
            Parent = parent;

            // Must run before the property assignments below, because each setter writes into the
            // button items created here.
            RegisterButtons();

            // Kept as the reset target that ClearValues restores.
            _defaultDateRange = new DateRange { From = from, To = to };
            FilterDateFrom = from;
            FilterDateTo = to;
            FilterOperations = _defaultOperationValue;
            // With default operations and no currency, the first caption holds only the formatted
            // date interval.
            FilterSelectedCaption.StringValue = PrepareFilterCaption();
        }
        #endregion

        #region public methods ....

        public override void ToggleFilterVisible() //Z215 TOGGLE_FILTER
        {
            IsFilterExpanded.Value = !IsFilterExpanded.Value;

            // On opening, the current values are snapshotted so that closing without AcceptFilter
            // can undo the edits. Whether currency can be chosen is also refreshed here.
            if (IsFilterExpanded.Value)
            {
                _prevData = new Data { Currency = FilterCurrency, Operations = FilterOperations, DateRange = new DateRange { From = FilterDateFrom, To = FilterDateTo } };
                UpdateCurrencyVisible();
            }
            else
            {
                // Closing by toggle discards any unaccepted edits by restoring the snapshot
                // through the setters, which also refreshes the button texts.
                if (_prevData != null)
                {
                    FilterCurrency = _prevData.Currency;
                    FilterOperations = _prevData.Operations;
                    FilterDateFrom = _prevData.DateRange.From;
                    FilterDateTo = _prevData.DateRange.To;
                }
            }
        }

        public override void AcceptFilter() //Z216 ACCEPT
        {
            // Collapses the panel directly rather than through ToggleFilterVisible, which would
            // restore the snapshot and throw away the chosen values.
            IsFilterExpanded.Value = false;
            IsFilterSelected.Value = true;
            FilterSelectedCaption.StringValue = PrepareFilterCaption();
            Parent.OnAcceptFilter();
        }

        public override void ClearFilter()//Z41 CLEAN_FILTER
        {
            // Dropping the snapshot means a later toggle-close keeps the cleared defaults.
            _prevData = null;
            IsFilterSelected.Value = false;
            ClearValues();
            // Runs after ClearValues so the caption below is built from the default values, with
            // currency keeping its last enabled state.
            UpdateItemsEnabled();
            FilterSelectedCaption.StringValue = PrepareFilterCaption();
            Parent.OnClearFilter();
        }

        public void ShowIfNeed()
        {
            // Expands only if the panel is closed. If the panel is already open, the flag stays
            // false and a later call may still open it.
            if (!_showIfNeed && !IsFilterExpanded.Value)
            {
                ToggleFilterVisible();
                _showIfNeed = true;
            }
        }

        public void UpdateCurrencyVisible()
        {
            // The currency button is enabled only when a broker account matching
            // IsMulticurrencyAccount is found.
            var brokerAccount = Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccount(account => account.IsMulticurrencyAccount); //Z24d IsAccountMulticurrency
            SetEnabledCurrencyChoose(brokerAccount != null);
        }

        #endregion

        #region private methods ....

        private void UpdateItemsEnabled()
        {
            // Each button is enabled first; the currency button is then set back to its remembered
            // state.
            ButtonItems.ForEach(item => item.IsEnabled.Value = true);
            SetEnabledCurrencyChoose(_currencyIsEnabled);
        }

        private void SetEnabledCurrencyChoose(bool enabled)
        {
            _currencyIsEnabled = enabled;
            _currencyItem.IsEnabled.Value = _currencyIsEnabled;
        }

        private string PrepareFilterCaption()
        {
            var captionSet = new List<string>();

            // Each part is added only when it differs from the default. For example, a non-default
            // operation plus a chosen currency gives [label, currency, interval], while defaults
            // give only the interval.
            if (FilterOperations != null && FilterOperations.Value != _defaultOperationValue)
                captionSet.Add(EvroMex.OperationType.AsShortLabel(FilterOperations.Value)); 

            // A currency stays out of the caption while the currency button is disabled, even if
            // one is still set.
            if (_currencyItem.IsEnabled.Value && FilterCurrency != null)
                captionSet.Add(FilterCurrency.ValueDesc);//Z119 PARAM_CURRENCY

            captionSet.Add(NorsavanDataHelper.FormatFromToDateTimeFilter(FilterDateFrom, FilterDateTo));//Z344 PARAM_INTERVAL

            // The date interval is always present, so the caption list is never empty.
            return NorsavanDataHelper.FormatCaptionFilter(captionSet);
        }

        #endregion

        #region filter items functions ....

        private void RegisterButtons()
        {
            _currencyItem = new FilterButtonItem(AppDictionary.Instance[":FilterCurrency"], AppDictionary.Instance[":FilterAnyChooseA"], OnPopupCurrency);
            _operationsItem = new FilterButtonItem(AppDictionary.Instance[":FilterOperations"], AppDictionary.Instance[":FilterAnyChooseE"], OnPopupOperations);
            _dateRangeItem = new FilterDateFromToItem(AppDictionary.Instance[":FilterDateFrom"], AppDictionary.Instance[":FilterDateTo"], OnPopupDateFrom, OnPopupDateTo);
            // FilterDateFrom and FilterDateTo still hold the field initializer's values here; the
            // constructor overwrites these texts right afterwards.
            _dateRangeItem.DateFromDesc.StringValue = DateTimeHelper.FormatShortDate(FilterDateFrom, false);
            _dateRangeItem.DateToDesc.StringValue = DateTimeHelper.FormatShortDate(FilterDateTo, false);
            ButtonItems.Add(_currencyItem);
            ButtonItems.Add(_operationsItem);
            ButtonItems.Add(_dateRangeItem);
        }

        private void ClearValues()
        {
            // Null means "any currency", and the setter shows the button's default text for it.
            FilterCurrency = null;
            FilterOperations = _defaultOperationValue;
            FilterDateFrom = _defaultDateRange.From;
            FilterDateTo = _defaultDateRange.To;
        }

        private void OnPopupDateFrom(UiView sender)
        {
            // Dates can be chosen up to the current moment. Picking a From later than To pulls To
            // forward: with To on the 5th, choosing the 10th as From sets both to the 10th.
            ChooseDateTime.ShowPopup(sender, FilterDateFrom, DateTime.MinValue, DateTime.Now, false, date =>
            {
                FilterDateFrom = date;
                if (date > FilterDateTo)
                    FilterDateTo = date;
            });
        }

        private void OnPopupDateTo(UiView sender)
        {
            ChooseDateTime.ShowPopup(sender, FilterDateTo, DateTime.MinValue, DateTime.Now, false, date =>
            {
                FilterDateTo = date;
                // This mirrors the From popup, so picking an earlier To pulls From back and the
                // range never inverts.
                if (date < FilterDateFrom)
                    FilterDateFrom = date;
            });
        }

        private void OnPopupOperations(UiView sender)
        {
            var account = Services.Get<NorsavanServiceProvider>()?.GetActiveBrokerAccount();
            // Without an active account, the Undefined account type is used to look up the
            // available operations.
            EvroMex.BrokerAccountType activeBrokerType = account?.AccountType ?? EvroMex.BrokerAccountType.AccountTypeValue.Undefined; //Z247
            var chooseItems = new List<ChoosePopupController.Item>()
            {
                new ChoosePopupController.DefaultItem(_defaultOperationValue, _operationsItem.DefaultValueDesc)
            };
            // The default item is added first, so it is filtered out of the account's operation
            // list to avoid a duplicate entry.
            chooseItems.AddRange(EvroMex.OperationType.AccountTypeToOperation(activeBrokerType.Value)
                .Where(x => x != _defaultOperationValue)
                .Select((operType) => (ChoosePopupController.Item)new ChoosePopupController.DefaultItem(operType, EvroMex.OperationType.AsShortLabel(operType))));

            // The chosen value is cast back to OperationTypeValue and passes through the
            // FilterOperations setter, which updates the button text.
            ChooseOption.ShowPopup(chooseItems, sender, chooseItem => FilterOperations = (EvroMex.OperationType.OperationTypeValue)chooseItem);
        }

        private void OnPopupCurrency(UiView sender)
        {
            // The same fixed four currencies are offered whatever the account.
            var currencies = new[]
            {
                new Currency(Currency.ValueType.PLN),
                new Currency(Currency.ValueType.USD),
                new Currency(Currency.ValueType.EUR),
                new Currency(Currency.ValueType.GBP)
            };
            var chooseItems = new List<ChoosePopupController.Item>()
            {
                new ChoosePopupController.DefaultItem(null, _currencyItem.DefaultValueDesc)
            };
            chooseItems.AddRange(currencies.Select(currency => new ChoosePopupController.DefaultItem(currency, currency.ValueDesc)));

            ChooseOption.ShowPopup(chooseItems, sender, chooseItem => FilterCurrency = chooseItem as Currency);
        }

        #endregion

        #region private structures ....

        /// <summary>
        /// A value type, so the snapshot in Data holds its own copy and later setter changes to
        /// _filterDateRange do not alter it.
        /// </summary>
        private struct DateRange
        {
            public DateTime From { get; set; }
            public DateTime To { get; set; }
        }

        /// <summary>
        /// Snapshot of all three filter values, taken when the panel opens.
        /// </summary>
        private class Data
        {
            public Currency Currency { get; set; }
            public EvroMex.OperationType Operations { get; set; }
            public DateRange DateRange { get; set; }
        }
        #endregion
    }
}

/*
 * Edits the current PAP filter. Its fields are loaded from PapContent.CurrentFilter, the date
 * pickers write into the filter at once and keep the range ordered, and OnApply copies the phrase
 * and body flag before handing the filter to the current PapContent and navigating away.
 */
using EvroMex;
using EvroMex.Configuration;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System;

namespace Welralin.FenveTec.Controllers
{
    public class PapFilterController : DispositionNavigationController
    {
        /// <summary>
        /// Taken from PapContent.CurrentFilter; date choices are written here immediately, while
        /// the phrase and body flag wait for OnApply.
        /// </summary>
        private Panels.PapContent.Filter _filter;
        public readonly SharedString DateFrom = new SharedString();
        public readonly SharedString DateTo = new SharedString();
        public readonly SharedString Phrase = new SharedString();
        public readonly SharedValue<bool> SearchInBody = new SharedValue<bool>();

        public PapFilterController()
        {
            Title = AppDictionary.Instance[":PapFilterControllerTitle"];
            Icon = "Bos/Ui/Icon.Filter";
            _filter = Panels.PapContent.CurrentFilter;
            UpdateDatesValues();
            Phrase.StringValue = _filter.Phrase;
            SearchInBody.Value = _filter.SearchInBody;
        }

        private void UpdateDatesValues()
        {
            DateFrom.StringValue = _filter.FormatShortDateFrom();
            DateTo.StringValue = _filter.FormatShortDateTo();
        }

        /// <summary>
        /// The picker opens on the chosen start, or on today, and cannot go past today. A missing
        /// end, or an end before the new start, is pulled to the same day. For example, picking day
        /// 12 with an end of day 10 gives day 12 to day 12.
        /// </summary>
        public void ChooseDateFrom(UiButton sender)
        {
            DateTime tmpTime = _filter.DateFrom.HasValue ? _filter.DateFrom.Value : DateTime.Today;

            CommonUi.Controllers.ChooseDateTime.ShowPopup(sender, tmpTime, DateTime.MinValue, DateTime.Today, false, date =>
            {
                _filter.DateFrom = date;
                if (!_filter.DateTo.HasValue)
                {
                    _filter.DateTo = date;
                }
                if (_filter.DateTo.Value < date)
                {
                    _filter.DateTo = date;
                }
                UpdateDatesValues();
            }, VerticalAlignment.Center, false);
        }

        /// <summary>
        /// Mirrors ChooseDateFrom: a missing start, or a start after the new end, is pulled back to
        /// the same day, so the range never inverts.
        /// </summary>
        public void ChooseDateTo(UiButton sender)
        {
            DateTime tmpTime = _filter.DateTo.HasValue ? _filter.DateTo.Value : DateTime.Today;

            CommonUi.Controllers.ChooseDateTime.ShowPopup(sender, tmpTime, DateTime.MinValue, DateTime.Today, false, date =>
            {
                _filter.DateTo = date;
                if (!_filter.DateFrom.HasValue)
                {
                    _filter.DateFrom = date;
                }
                if (_filter.DateFrom.Value > date)
                {
                    _filter.DateFrom = date;
                }
                UpdateDatesValues();
            }, VerticalAlignment.Center, false);
        }

        public string PhraseChanged(string phrase)
        {
            // The phrase is returned unchanged, so the input keeps what was typed; it reaches the
            // filter only on OnApply.
            Phrase.StringValue = phrase;
            return phrase;
        }

        public void OnApply()
        {
            // The phrase and body flag are copied just before applying, because until now they
            // lived only in the bound fields.
            _filter.SearchInBody = SearchInBody.Value;
            _filter.Phrase = Phrase.StringValue;
            CommonUi.SinglePanelContent<PapController, Panels.PapContent>.Current.OnApplyFilter(_filter);
            NavigateTo(null);
        }
    }
}

/*
 * Keeps two label sets for a chart's buy and sell buttons in step with one instrument's live data.
 * The constructor subscribes to change events on the first entry of the sell and buy value and
 * volume lists, and on the unit field. Any of those four value or volume changes refreshes both
 * label sets from the first value, volume and count entries, and a unit change pushes the unit
 * string to both. Dispose detaches the same five handlers, so it must be called to stop the
 * instrument's data from holding and updating this object.
 */
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using ElteVex.Provider;
using System;

namespace Welralin.FenveTec.DataObject
{
    public class BelowChartPanelBinding : IDisposable
    {
        readonly InstrumentContent _content;
        public readonly ButtonsLabels BuyLabels;
        public readonly ButtonsLabels SellLabels;

        public BelowChartPanelBinding(InstrumentContent content)
        {
            _content = content;
            BuyLabels = new ButtonsLabels(_content.Symbol);
            SellLabels = new ButtonsLabels(_content.Symbol);
            // Count changes have no subscription, so the labels show a new count only when a value
            // or volume event fires.
            _content.Data.ValueSell[0].Value.ValueChanged += UpdateButtonsLabels;
            _content.Data.ValueBuy[0].Value.ValueChanged += UpdateButtonsLabels;
            _content.Data.VolumeSell[0].Value.ValueChanged += UpdateButtonsLabels;
            _content.Data.VolumeBuy[0].Value.ValueChanged += UpdateButtonsLabels;
            _content.Data.Unit.ValueChanged += UpdateButtonUnits;
        }

        private void UpdateButtonsLabels(FieldValue val)
        {
            // Both sides are refreshed whichever field changed; the changed value passed in is not
            // used.
            BuyLabels.Update(_content.Data.ValueBuy[0], _content.Data.VolumeBuy[0], _content.Data.CountBuy[0]);
            SellLabels.Update(_content.Data.ValueSell[0], _content.Data.VolumeSell[0], _content.Data.CountSell[0]);
        }

        private void UpdateButtonUnits()
        {
            BuyLabels.UpdateUnitString(_content.Data.Unit.StringValue);
            SellLabels.UpdateUnitString(_content.Data.Unit.StringValue);
        }


        void IDisposable.Dispose()
        {
            _content.Data.ValueSell[0].Value.ValueChanged -= UpdateButtonsLabels;
            _content.Data.ValueBuy[0].Value.ValueChanged -= UpdateButtonsLabels;
            _content.Data.VolumeSell[0].Value.ValueChanged -= UpdateButtonsLabels;
            _content.Data.VolumeBuy[0].Value.ValueChanged -= UpdateButtonsLabels;
            _content.Data.Unit.ValueChanged -= UpdateButtonUnits;
        }

        public class ButtonsLabels : BuySellButtonsLabels
        {
            private readonly Symbol _symbol;

            public ButtonsLabels(Symbol symbol)
            {
                _symbol = symbol;
            }

            /// <summary>
            /// Buy and Sell both pass 0 as the second argument.
            /// </summary>
            public void Buy()
            {
                Services.Get<AppBehavior>().Buy(_symbol, 0);
            }

            public void Sell()
            {
                Services.Get<AppBehavior>().Sell(_symbol, 0);
            }
        }
    }
}

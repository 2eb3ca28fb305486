/*
 * Drives the buy and sell buttons of an instrument details view. When the view is added, it fills
 * two label sets from the first (index 0) buy and sell entries and from the unit string. It then
 * subscribes to changes in the index-0 value and volume fields and in the unit, and it removes
 * those same handlers when the view is removed. Buy and Sell pass the symbol and index to
 * AppBehavior only while CanTrade is true. Each label set also stays disabled unless the
 * instrument properties exist and mark the symbol as a transaction asset.
 */
using Sitana.Framework.Cs;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;


namespace Welralin.FenveTec.Controllers.Content
{
    class DetailsBosController : DetailsController
    {
        public readonly ButtonsLabels BuyLabels;
        public readonly ButtonsLabels SellLabels;
		public DetailsBosController(InstrumentContent content)
            : base(content)
        {
            BuyLabels = new ButtonsLabels(this);
            SellLabels = new ButtonsLabels(this);

            // Seeds the base class's trading flag from the instrument data once, at construction.
            _canTradeInternal = _content.Data.CanTrade;

        }

        public override void OnViewAdded()
        {
            base.OnViewAdded();

            // An empty FieldValue is enough because the handler ignores its argument and reads
            // every field itself.
            UpdateButtonsLabels(new FieldValue());
            
            UpdateButtonsUnits();

            _content.Data.ValueBuy[0].Value.ValueChanged += UpdateButtonsLabels;
            _content.Data.ValueSell[0].Value.ValueChanged += UpdateButtonsLabels;
            _content.Data.VolumeBuy[0].Value.ValueChanged += UpdateButtonsLabels;
            _content.Data.VolumeSell[0].Value.ValueChanged += UpdateButtonsLabels;

            _content.Data.Unit.ValueChanged += UpdateButtonsUnits;

        }

        public override void OnViewRemoved()
        {
            base.OnViewRemoved();

            // These must match the subscriptions in OnViewAdded one for one. Otherwise the data
            // fields keep referencing this controller and keep updating labels of a removed view.
            _content.Data.ValueBuy[0].Value.ValueChanged -= UpdateButtonsLabels;
            _content.Data.ValueSell[0].Value.ValueChanged -= UpdateButtonsLabels;
            _content.Data.VolumeBuy[0].Value.ValueChanged -= UpdateButtonsLabels;
            _content.Data.VolumeSell[0].Value.ValueChanged -= UpdateButtonsLabels;

            _content.Data.Unit.ValueChanged -= UpdateButtonsUnits;
        }

        public override void Buy(int index)
        {
            // When trading is off the call does nothing, and the index is not checked here.
            if (CanTrade.Value)
            {
                Services.Get<AppBehavior>().Buy(_content.Symbol, index);
            }
        }

        public override void Sell(int index)
        {
            if (CanTrade.Value)
            {
                Services.Get<AppBehavior>().Sell(_content.Symbol, index);
            }
        }

        /// <summary>
        /// Both sides are rebuilt from value, volume and count on any single field change, so one
        /// handler serves all four subscriptions.
        /// </summary>
        void UpdateButtonsLabels(FieldValue val)
        {
            BuyLabels.Update(_content.Data.ValueBuy[0], _content.Data.VolumeBuy[0], _content.Data.CountBuy[0]);
            SellLabels.Update(_content.Data.ValueSell[0], _content.Data.VolumeSell[0], _content.Data.CountSell[0]);
        }

        void UpdateButtonsUnits()
        {
            BuyLabels.UpdateUnitString(_content.Data.Unit.StringValue);
            SellLabels.UpdateUnitString(_content.Data.Unit.StringValue);
        }

        public class ButtonsLabels : BuySellButtonsLabels
        {
            private readonly DetailsBosController _controller;

            public ButtonsLabels(DetailsBosController controller)
            {
                _controller = controller;
            }

            protected override bool ShouldEnable
            {
                get
                {
                    // A null Properties short-circuits to false before IsTransactionAsset is
                    // called.
                    return base.ShouldEnable && _controller._content.Data.Properties != null && SymbolsTools.IsTransactionAsset(_controller._content.Symbol, _controller._content.Data.Properties);
                }
            }
        }
    }
}

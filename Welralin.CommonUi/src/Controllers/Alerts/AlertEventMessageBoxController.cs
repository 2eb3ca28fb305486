/*
 * Drives the one popup shown when an alert fires. Show closes any previous popup and does nothing
 * more while the login screen is open. Otherwise it fills shared values bound to the view (side,
 * symbol name, value, whether buy/sell is allowed), makes the view visible, takes input focus and
 * registers with the extended keyboard manager. CloseMessageBox undoes these steps. It is reached
 * from the cancel and buy/sell actions, the back key, Enter or the letter O, and the login screen
 * opening. The constructor enforces a single instance, exposed through the static Current.
 */
using System;
using Android.Views;
using AlertsModule.DataObjects;
using ElteVex;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Input;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Misc;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using ElteVex.Access;

namespace Welralin.CommonUi.Controllers.Alerts
{
    public class AlertEventMessageBoxController : UiController, IFocusable, IBackable
    {
        /// <summary>
        /// Set only by the constructor and read by AlertEventMessageBox to reach this instance.
        /// </summary>
        public static AlertEventMessageBoxController Current { get; private set; }
        void IFocusable.Unfocus()
        {

        }
        Symbol _symbol;
        int IFocusable.Bottom => 0;
        void IFocusable.OnKey(Microsoft.Xna.Framework.Input.Keys key)
        {

        }
        /// <summary>
        /// One-shot callback: CloseMessageBox invokes it and then resets it to null, so each
        /// assignment fires at most once.
        /// </summary>
        EmptyArgsVoidDelegate _onMessageBoxClose = null;

        void IFocusable.OnCharacter(char character)
        {
            // Enter, 'o' and 'O' dismiss the popup the same way as the cancel button; any other
            // character is ignored.
            switch (character)
            {
                case '\n':
                case 'o':
                case 'O':
                    OnMessageBoxCancel();
                    break;
            }


        }

        public readonly SharedString AlertName = new SharedString();
        public readonly SharedString AlertSymbol = new SharedString();
        public readonly SharedFieldValue AlertValue = new SharedFieldValue();
        public readonly SharedValue<bool> Sell = new SharedValue<bool>();
        public readonly SharedValue<bool> EnableBuySell = new SharedValue<bool>();
        public readonly SharedValue<bool> IsAlertOffer = new SharedValue<bool>();

        void IFocusable.SetText(string text)
        {

        }
        public AlertEventMessageBoxController()
        {

            // Current is a single static slot, so constructing a second controller throws instead
            // of replacing it.
            if (Current != null)
            {
                throw new Exception("Only one AlertEventMessageBoxController is allowed.");
            }
            Current = this;
            MainController.Current.IsOpenedLoginScreen.ValueChanged += IsOpenedLoginScreen_ValueChanged;

        }

        private void IsOpenedLoginScreen_ValueChanged(bool newValue)
        {
            if (newValue)
            {
                // Goes through AlertEventMessageBox so the close is queued on the UI task rather
                // than run inside the value-change notification.
                AlertEventMessageBox.Close();
            }
        }

        void SetText(AlertDefinitionData alertData, AlertEventGenerate alert, Symbol symbol, SymbolProperties properties)
        {
            _symbol = symbol;

            // Side 'B' sets Sell true and checks BuyItemType against Bid; any other side char,
            // e.g. 'S', sets Sell false and checks SellItemType against Ask.
            if (alert.Side == 'B')
            {
                Sell.Value = true;
                IsAlertOffer.Value = alertData.BuyItemType == BuySellItemType.Bid;

            }
            else
            {
                Sell.Value = false;
                IsAlertOffer.Value = alertData.SellItemType == BuySellItemType.Ask;
            }

            // Uses the long/short names setting as it stands when the popup is shown; nothing in
            // this class refreshes it while the popup is open.
            AlertSymbol.StringValue = (SingletonSettings<CommonSettings>.Instance.LongNames) ? _symbol.LongName : _symbol.ShortName;
            AlertName.StringValue = alertData.Name;
            FieldValue fieldvalue = new FieldValue();
            fieldvalue.SetValue(alert.Value, true);
            // Precision from the symbol's properties is applied before the value is set on the
            // shared field.
            AlertValue.UpdatePrecission(properties.Precision, properties.MaxPrecision, false);
            AlertValue.Set(fieldvalue, false);
            (View as UiContainer).RecalculateAll();
            ForceUpdate(0);
            (View as UiContainer).RecalculateAll();
            ForceUpdate(0);



            UiTask.BeginInvoke(AdjustSize);

        }

        internal void Show(AlertDefinitionData alertData, AlertEventGenerate alert, Symbol symbol, SymbolProperties properties)
        {
            // Clears any popup still showing, including its focus and keyboard registration.
            // Because this runs first, an open login screen leaves the popup hidden.
            CloseMessageBox();
            if (MainController.Current.IsOpenedLoginScreen.Value)
                return;
            UiEditBoxBase.CurrentlyFocused?.Unfocus();
            AppBehavior _behavior = Services.Get<AppBehavior>();

            // The buy/sell buttons are enabled only when the app allows transactions at all and
            // allows them on this instrument.
            EnableBuySell.Value = _behavior.EnableBuySell && _behavior.CanMakeTransactionOnInstrument(properties);
            SetText(alertData, alert, symbol, properties);
            ShowElement(View.Id);
            AppMain.Current.SetFocus(this);
            Singleton<ExtendedKeyboardManager>.Instance.Add(this);
        }

        public void OnMessageBoxCancel()
        {
            CloseMessageBox();

        }

        public void OnMessageBoxSell()
        {
            BuySell(false);
        }

        public void OnMessageBoxBuy()
        {
            BuySell(true);
        }

        private void BuySell(bool buy)
        {
            // _symbol is used before CloseMessageBox, because closing sets it to null.
            AppBehavior _behavior = Services.Get<AppBehavior>();

            if (buy)
            {
                _behavior.Buy(_symbol, 0);
            }
            else
            {
                _behavior.Sell(_symbol, 0);
            }

            CloseMessageBox();
        }






        /// <summary>
        /// Show also calls this, so it runs even when the popup is already hidden. It hides the
        /// view, drops the symbol, fires the one-shot callback and releases focus and keyboard
        /// registration.
        /// </summary>
        public void CloseMessageBox()
        {
            View.Visible = false;
            _symbol = null;
            if (_onMessageBoxClose != null)
            {
                _onMessageBoxClose.Invoke();
                _onMessageBoxClose = null;
            }
            AppMain.Current.ReleaseFocus(this);
            Singleton<ExtendedKeyboardManager>.Instance.Remove(this);
        }



        private void AdjustSize()
        {
            (View as UiContainer).RecalculateAll();
            ForceUpdate(0);
            (View as UiContainer).RecalculateAll();
            ForceUpdate(0);
        }

        /// <summary>
        /// Returns true, so back counts as handled even if the popup was already hidden.
        /// </summary>
        bool IBackable.OnBack()
        {
            OnMessageBoxCancel();
            return true;
        }
    }
}

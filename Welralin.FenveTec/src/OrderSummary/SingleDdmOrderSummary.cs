/*
 * Holds the display data for a DDM order summary popup. The constructor stores the order, fills up
 * to three message and header slots from OrdersHelper, and fills the position details through the
 * base class. ShowPopup hands this instance to SingleDdmOrderSummaryController through a static
 * field before opening the view. SubCommisionVisible tells the view which sub-commission slots to
 * show.
 */
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Cs;
using System.Collections.Generic;

namespace Welralin.FenveTec.OrderSummary
{
    public class SingleDdmOrderSummary : SingleOrderSummaryBase
    {
        public readonly OrderMultileg Order;

        public string Operation { get; set; }

        public SingleDdmOrderSummary(OrderMultileg order, OrderCalculateResponse response, NewDDMPlusCommisionData commisionData, SecInfoResponse secInfoResponse)
        {
            Order = order;
            Update(order, response, commisionData, secInfoResponse);
        }

        public void ShowPopup()
        {
            // The popup view gets its data from this static field, so it is set before Show.
            SingleDdmOrderSummaryController.NewControllerSummary = this;
            ModalPopupController.Current.Show("[BRAND]/Views/Order/DdmOrderSummary");
        }

        /// <summary>
        /// For DdmSell and DdmStop no slot is visible. Slot 1 is visible only for OCO, and every
        /// other index is visible for the remaining kinds.
        /// </summary>
        public bool SubCommisionVisible(int idx)
        {
            if (Order.NorsavanDdmOrderType.Value == EvroMex.DdmOrderType.DdmOrderTypeValue.DdmSell || Order.NorsavanDdmOrderType.Value == EvroMex.DdmOrderType.DdmOrderTypeValue.DdmStop)
                return false;

            if (idx == 1)
            {
                if (Order.NorsavanDdmOrderType.Value == EvroMex.DdmOrderType.DdmOrderTypeValue.DdmOco)
                    return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Three slots hold the main leg plus up to two sub commissions, so OrdersHelper must
        /// return at most three entries.
        /// </summary>
        public readonly SharedString[] MessageFormatted = new SharedString[3];
        public readonly SharedString[] Header = new SharedString[3];

        private void Update(OrderMultileg order, OrderCalculateResponse response, NewDDMPlusCommisionData commisionData, SecInfoResponse secInfoResponse)
        {
            var headers = new List<string>();

            var op = OrdersHelper.FormatRichTextFromOrder(order, commisionData, headers);
            for (int i = 0; i < op.Length; i++)
            {
                var val = op[i];
                MessageFormatted[i] = val;

                // Once any header exists, headers is indexed in step with the messages, so it
                // needs an entry for every message index. Kinds that add no headers leave Header
                // unset.
                if (headers.Count > 0)
                {
                    Header[i] = headers[i];
                }
            }

            var portfolio = commisionData.RequestedProperties;
            
            // Clears any existing position rows before filling them.
            Positions.Clear();

            // Cash-segment sells use the ISIN and the security-info response, and other sells use
            // the contracted details. For buys, cash uses the buy details and other segments use
            // the contracted details. All are in PLN.
            if (order.OrderSide.Value == OrderSide.SideValue.Sell)
            {
                if (portfolio.MarketSegment.Value == ElteVex.MarketSegment.ValueMarket.Cash)
                {
                    FillDetailsCashSell(order.AccountNumber, order.Isin, ElteVex.Provider.SymbolsTools.CurrencyPLN,
                            ElteVex.Provider.SymbolsTools.GPWMarket, response, secInfoResponse);
                }
                else
                {
                    FillDetailsContracted(order.AccountNumber, ElteVex.Provider.SymbolsTools.CurrencyPLN, response);
                }
            }
            else

            if (portfolio.MarketSegment.Value == ElteVex.MarketSegment.ValueMarket.Cash)
            {
                FillDetailsCashBuy(order.AccountNumber, ElteVex.Provider.SymbolsTools.CurrencyPLN, response);
            }
            else
            {
                FillDetailsContracted(order.AccountNumber, ElteVex.Provider.SymbolsTools.CurrencyPLN, response);
            }
        }
    }
}

/*
 * Builds a FIX message of type F that names one order both by a fresh client id in tag 11 and by
 * its NormetorOrderId in tag 37, and reports the outcome through OrderCancelHandler. Overriding
 * NormetorId lets replies carrying that order id be matched back to this request, in addition to
 * matching by RequestId. An execution report first updates the client's stored copy of the order
 * and then raises the event. A cancel reject, message reject, disconnect, connection error or
 * missing response each raise the event with the matching member set.
 */
using ElteVex.Enums;
using EvroMex.MessagesReceived;
using System;

namespace EvroMex.MessagesSend
{
    public class OrderCancel : Request
    {
        #region fields

        /// <summary>
        /// Regenerated on every ToByteArray call, so a rebuilt cancel carries a new id in tag 11.
        /// </summary>
        private RequestId ClientOrderId;

        #endregion

        #region properties

        /// <summary>
        /// Drives both tag 37 and the NormetorId match that links incoming replies back to this
        /// request.
        /// </summary>
        public NormetorOrderId NormetorOrderId;

        public string Isin;
        public string AccountNumber;
        public OrderSide Side;

        /// <summary>
        /// Tag 38 is sent only when a quantity is given.
        /// </summary>
        public int? OrderQty;

        public Welralin.CommonUi.DataObjects.Currency QuoteCurrency;
        public Welralin.CommonUi.DataObjects.Currency SettlementCurrency;
        public string NorsavanExchangeShortName;
        #endregion

        #region events
        public event EventHandler<OrderCancelEventArgs> OrderCancelHandler;

        #endregion

        #region protected methods

        protected override bool RequireRequestId
        {
            get
            {
                return true;
            }
        }

        internal override bool NeedConfirmation
        {
            get { return true; }
        }

        public override RequestId RequestId
        {
            get { return ClientOrderId; }
            protected set { ClientOrderId=value; }
        }

        protected override NormetorOrderId NormetorId
        {
            get { return this.NormetorOrderId; }
        }

        #endregion

        #region public methods

        public OrderCancel() : base("F")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // ClientOrderId and NormetorOrderId bind to the generic overload, so their ToString
            // output becomes the tag value.
            this.AddFixValue(11, ClientOrderId);
            this.AddFixValue(37, this.NormetorOrderId);
            AddFixValue(60, PrepareFixUtcDateTimeNow());
            AddFixValue(1, AccountNumber);
            // The ISIN is written twice, in tag 55 and again in tag 48.
            AddFixValue(55, Isin);
            AddFixValue(48, Isin);
            AddFixValue(22, "4");

            // Side is left out both when it is unset and when it is Any.
            if (Side != null && Side.Value != OrderSide.SideValue.Any)
            {
                AddFixValue(54, Side.ValueToString());
            }

            if (OrderQty != null)
            {
                this.AddFixValue(38, ((int)OrderQty));
            }

            if (QuoteCurrency != null)
            {
                AddFixValue(15, QuoteCurrency.ValueDesc);
            }

            if (SettlementCurrency != null)
            {
                AddFixValue(120, SettlementCurrency.ValueDesc);
            }

            if (!String.IsNullOrEmpty(NorsavanExchangeShortName))
            {
                AddFixValue(10717, NorsavanExchangeShortName);
            }
        }

        #endregion

        #region internal methods

        internal override void OnDisconnect()
        {
            OnDisconnect(OrderCancelHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(OrderCancelHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(OrderCancelHandler);
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            if (OrderCancelHandler != null)
            {
                OrderCancelHandler(this, new OrderCancelEventArgs { MessageReject = messageReject });
            }
        }

        internal override void OnExecutionReport(TallelioClient tallelioClient, OrderExecutionReport executionReport)
        {
            // Looks the order up by the id carried in the report, not by this request's own
            // NormetorOrderId.
            Order order = tallelioClient.FindReceivedOrder(executionReport.NormetorOrderId);
            if (order != null)
            {
                // The stored order is updated before subscribers are told, so handlers already see
                // its new state.
                order.Update(executionReport);

                if (OrderCancelHandler != null)
                {
                    OrderCancelHandler(this, new OrderCancelEventArgs { OrderExecutionReport = executionReport });
                }
            }
            else
            {
                // An unknown order still raises the event, with a null report, so subscribers must
                // allow for OrderExecutionReport being null.
                if (OrderCancelHandler != null)
                {
                    OrderCancelHandler(this, new OrderCancelEventArgs { OrderExecutionReport = null });
                }
            }
        }

        internal override void OnOrderCancelReject(OrderCancelReject orderCancelReject)
        {
            if (OrderCancelHandler != null)
            {
                OrderCancelHandler(this, new OrderCancelEventArgs { OrderCancelReject = orderCancelReject });
            }
        }

        #endregion
    }
}

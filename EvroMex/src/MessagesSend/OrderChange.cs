/*
 * Builds a FIX message of type G for an existing order, named by a fresh client id in tag 11 and
 * its NormetorOrderId in tag 37. It carries quantity, price, side and type, plus optional
 * validity, expiry, quantity limits, payment type and collar bounds. Like OrderCancel it overrides
 * NormetorId so that replies for that order find this request, and NeedConfirmation starts a
 * response timer after each build. AddTypeValidityOrder decides which expiry field, if any, is
 * sent. Execution reports update the client's stored order before OrderChangeHandler is raised;
 * rejects, disconnects and missing responses are raised as OrderChangeEventArgs with the matching
 * member set.
 */
using ElteVex.Enums;
using EvroMex.MessagesReceived;
using System;

namespace EvroMex.MessagesSend
{
    public class OrderChange : Request
    {
        #region fields

        private RequestId OrderId;

        #endregion

        #region properties

        public NormetorOrderId NormetorOrderId;

        public string Isin;
        public string AccountNumber;
        /// <summary>
        /// Not nullable, so tag 38 is always sent, and an unset quantity goes out as 0.
        /// </summary>
        public int OrderQty;
        public double? Price;
        /// <summary>
        /// Side and Type are read without a null check in CreateFixMessageBody, so both must be set
        /// before building.
        /// </summary>
        public OrderSide Side;
        public OrderType Type;
        public double? ActivationLimit;
        public ValidityOrderType ValidityOrderType;
        /// <summary>
        /// ExpireTime and ExpireDate matter only for GTD validity; if both are set, only ExpireTime
        /// is sent.
        /// </summary>
        public DateTime? ExpireTime;
        public DateTime? ExpireDate;
        public double? MinQty;
        public double? MaxFloor;
        public DeferredPaymentType Otp;
        public double? NorsavanCollarLow;
        public double? NorsavanCollarHigh;
        #endregion

        #region events
        public event EventHandler<OrderChangeEventArgs> OrderChangeHandler;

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
            get { return OrderId; }
            protected set { OrderId=value; }
        }

        protected override NormetorOrderId NormetorId
        {
            get { return this.NormetorOrderId; }
        }

        #endregion

        #region public methods

        public OrderChange() : base("G")
        {
        }

        protected override void CreateFixMessageBody()
        {
            this.AddFixValue(11, OrderId);
            this.AddFixValue(37, this.NormetorOrderId);
            AddFixValue(55, Isin);
            AddFixValue(48, Isin);
            AddFixValue(22, "4");
            AddFixValue(1, AccountNumber);
            AddFixValue(60, PrepareFixUtcDateTimeNow());
            // The int binds to the generic overload, so it is written as is with no rounding, e.g.
            // 38=150.
            this.AddFixValue(38, OrderQty);

            if (Price != null)
            {
                AddFixValue(44, (double)Price);
            }

            AddFixValue(54, Side.ValueToString());
            AddFixValue(40, Type.ValueToString());

            if (ActivationLimit != null)
            {
                AddFixValue(99, (double)ActivationLimit);
            }

            AddTypeValidityOrder();

            if (MinQty != null)
            {
                AddFixValue(110, (double)MinQty);
            }

            if (MaxFloor != null)
            {
                AddFixValue(111, (double)MaxFloor);
            }

            if (Otp != null)
            {
                AddFixValue(10500, Otp.ValueToString());
            }

            if (NorsavanCollarLow != null)
            {
                AddFixValue(10704, (double)NorsavanCollarLow);
            }

            if (NorsavanCollarHigh != null)
            {
                AddFixValue(10705, (double)NorsavanCollarHigh);
            }
        }

        /// <summary>
        /// Writes tag 59 when a validity type is set. Then, only for GTD, it writes one expiry
        /// field: ExpireTime converted from Warsaw time to UTC in tag 126, or else ExpireDate as a
        /// plain date in tag 432. Any other validity type sends no expiry even when one is given.
        /// </summary>
        private void AddTypeValidityOrder()
        {
            if (ValidityOrderType != null)
            {
                AddFixValue(59, ValidityOrderType.ValueToString());

                if ((ExpireTime != null) || (ExpireDate != null))
                {
                    if (ValidityOrderType.Value == ValidityOrderType.ValidityOrderValue.GTD)
                    {
                        if (ExpireTime != null)
                        {
                            // ExpireTime is read as a time in _gpwTimeZone, e.g. 17:00 in summer
                            // (UTC+2) is sent as 15:00 UTC; ConvertTimeToUtc throws when the
                            // value's Kind does not match that zone, so an Unspecified Kind is
                            // expected.
                            AddFixValue(126, PrepareFixUtcDateTime((DateTime)ExpireTime, _gpwTimeZone));
                        }
                        else if (ExpireDate != null)
                        {
                            AddFixValue(432, PrepareFixDate((DateTime)ExpireDate));
                        }
                    }
                }
            }
        }

        #endregion

        #region internal methods

        internal override void OnDisconnect()
        {
            OnDisconnect(OrderChangeHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(OrderChangeHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(OrderChangeHandler);
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            if (OrderChangeHandler != null)
            {
                OrderChangeHandler(this, new OrderChangeEventArgs { MessageReject = messageReject });
            }
        }

        internal override void OnExecutionReport(TallelioClient tallelioClient, OrderExecutionReport executionReport)
        {
            // The lookup uses the id from the report, and when that order is unknown subscribers
            // receive a null report.
            Order order = tallelioClient.FindReceivedOrder(executionReport.NormetorOrderId);
            if (order != null)
            {
                // Updating first means handlers already see the changed order.
                order.Update(executionReport);

                if (OrderChangeHandler != null)
                {
                    OrderChangeHandler(this, new OrderChangeEventArgs { OrderExecutionReport = executionReport });
                }
            }
            else
            {
                if (OrderChangeHandler != null)
                {
                    OrderChangeHandler(this, new OrderChangeEventArgs { OrderExecutionReport = null });
                }
            }
        }

        internal override void OnOrderCancelReject(OrderCancelReject orderCancelReject)
        {
            if (OrderChangeHandler != null)
            {
                OrderChangeHandler(this, new OrderChangeEventArgs { OrderCancelReject = orderCancelReject });
            }
        }

        #endregion
    }
}

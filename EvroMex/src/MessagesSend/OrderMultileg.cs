/*
 * Builds a New Order Multileg (FIX MsgType AB) for one instrument with a conditional order type in
 * NorsavanDdmOrderType, writing each set optional field and then every leg through SymbolMultileg.
 * Building the body also fixes how many execution reports to wait for. Each report becomes an
 * Order, and when the count reaches zero the orders go to the client, the request is flagged for
 * removal and OrderMultilegHandler receives the whole list. Rejects and connection problems are
 * reported to the same handler. The file also holds OutlookReadMessagesRequest, a NewsRequestEx
 * preset for reading Outlook messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.Enums;
using Sitana.Framework.Extensions;

namespace EvroMex.MessagesSend
{
    public class OrderMultileg : Request
    {

        /// <summary>
        /// Serves as both the request id and the client order id written to tag 11.
        /// </summary>
        protected RequestId OrderRequestId;

        public OrderSide OrderSide;
        public OrderType OrderType;
        public DdmOrderType NorsavanDdmOrderType;
        public DeferredPaymentType Otp;
        public double? Price;
        public double? StopPx;
        public string AccountNumber;
        public DateTime? TradeDate;
        public DateTime? ExpireDate;
        public DateTime? ExpireTime;
        public DateTime? EffectiveTime;
        public ValidityOrderType TimeInForce;
        public string Isin;
        public double? OrderQty;
        public double? NorsavanActPrice;
        public double? NorsavanActCondition;
        public bool? NorsavanActConditionPercent;
        /// <summary>
        /// Written to tag 555 exactly as given and not derived from SymbolMultileg.Count, so the
        /// caller must keep the two consistent.
        /// </summary>
        public int LegsNumber;
        public double? NorsavanCollarLow;
        public double? NorsavanCollarHigh;
        public List<SymbolMultileg> SymbolMultileg;

        protected override bool RequireRequestId { get { return true; } }

        public override RequestId RequestId { get { return OrderRequestId; } protected set { OrderRequestId = value; } }

        internal override bool NeedConfirmation { get { return true; } }

        private bool _canRemoveAfterProcess;
        internal override bool CanRemoveAfterProcess { get { return _canRemoveAfterProcess; } }

        /// <summary>
        /// Orders built from the received execution reports; the reference is dropped once the
        /// expected count is reached.
        /// </summary>
        private List<Order> _listReceivedOrder = new List<Order>();
        /// <summary>
        /// Set by CalculateExpectedExecutionReportCount when the body is built, then counted down
        /// once per report.
        /// </summary>
        private int _expectedERs;

        public event EventHandler<OrderMultilegEventHandler> OrderMultilegHandler;

        public OrderMultileg()
            : base("AB")
        {
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(11, OrderRequestId);
            AddFixValue(54, OrderSide.ValueToString());
            AddFixValue(40, OrderType.ValueToString());
            AddFixValue(10608, NorsavanDdmOrderType.ValueToString());
            AddFixValue(10500, Otp.ValueToString());
            if (Price.HasValue)
                AddFixValue(44, Price.Value);
            if (StopPx.HasValue)
                AddFixValue(99, StopPx.Value);
            AddFixValue(1, AccountNumber);
            if (TradeDate.HasValue)
                AddFixValue(75, PrepareFixDate(TradeDate.Value));
            if (ExpireDate.HasValue)
                AddFixValue(432, PrepareFixDate(ExpireDate.Value));
            if (ExpireTime.HasValue)
                AddFixValue(126, PrepareFixUtcDateTime(ExpireTime.Value, _gpwTimeZone));
            if (EffectiveTime.HasValue)
                AddFixValue(168, PrepareFixUtcDateTime(EffectiveTime.Value, _gpwTimeZone));
            if (TimeInForce != null)
                AddFixValue(59, TimeInForce.ValueToString());
            AddFixValue(48, Isin);
            // Source value 4 marks the tag 48 identifier as an ISIN, the same way each leg writes
            // 603.
            AddFixValue(22, "4");
            if (OrderQty.HasValue)
                AddFixValue(38, OrderQty.Value);
            if (NorsavanActPrice.HasValue)
                AddFixValue(10574, NorsavanActPrice.Value);
            if (NorsavanActCondition.HasValue)
                AddFixValue(10575, NorsavanActCondition.Value);
            // True writes "P" and false writes "K"; null leaves tag 10576 out.
            if (NorsavanActConditionPercent.HasValue)
                if (NorsavanActConditionPercent.Value)
                    AddFixValue(10576, "P");
                else
                    AddFixValue(10576, "K");
            // The transaction time is taken when the body is built, not when the object is
            // created.
            AddFixValue(60, PrepareFixUtcDateTimeNow());
            if (NorsavanCollarLow.HasValue)
                AddFixValue(10704, NorsavanCollarLow.Value);
            if (NorsavanCollarHigh.HasValue)
                AddFixValue(10705, NorsavanCollarHigh.Value);
            AddFixValue(555, LegsNumber);
            if (SymbolMultileg != null)
                foreach (var multilegSymbol in SymbolMultileg)
                {
                    // Only Oto, Oco and Oro copy the order's collar limits onto every leg,
                    // overwriting the leg's own values even with null; Stop and TrailingStop legs
                    // keep whatever they had.
                    switch (NorsavanDdmOrderType.Value)
                    {
                        case DdmOrderType.DdmOrderTypeValue.Stop:
                            break;
                        case DdmOrderType.DdmOrderTypeValue.TrailingStop:
                            break;
                        case DdmOrderType.DdmOrderTypeValue.Oto:
                        case DdmOrderType.DdmOrderTypeValue.Oco:
                        case DdmOrderType.DdmOrderTypeValue.Oro:
                            multilegSymbol.NorsavanCollarLow = NorsavanCollarLow;
                            multilegSymbol.NorsavanCollarHigh = NorsavanCollarHigh;
                            break;
                    }
                    multilegSymbol.CreateFixMessageBody(this);
                }
            // The count is computed after the legs are written, and an order type other than the
            // five listed throws at this point.
            CalculateExpectedExecutionReportCount();
        }

        private void CalculateExpectedExecutionReportCount()
        {
            // Example: an Oco order waits for three reports, Oto and Oro for two, and Stop and
            // TrailingStop for one.
            switch (NorsavanDdmOrderType.Value)
            {
                case DdmOrderType.DdmOrderTypeValue.Stop:
                    _expectedERs = 1;
                    break;
                case DdmOrderType.DdmOrderTypeValue.TrailingStop:
                    _expectedERs = 1;
                    break;
                case DdmOrderType.DdmOrderTypeValue.Oto:
                case DdmOrderType.DdmOrderTypeValue.Oro:
                    _expectedERs = 2;
                    break;
                case DdmOrderType.DdmOrderTypeValue.Oco:
                    _expectedERs = 3;
                    break;
                default:
                    throw new InvalidOperationException("Nieznany typ zlecenia");
            }
        }

        internal override void OnDisconnect()
        {
            OnDisconnect(OrderMultilegHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(OrderMultilegHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(OrderMultilegHandler);
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            OrderMultilegHandler?.Invoke(this, new OrderMultilegEventHandler { MessageReject = messageReject });
        }

        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            OrderMultilegHandler?.Invoke(this, new OrderMultilegEventHandler { BusinessMessageReject = businessMessageReject });
        }

        /// <summary>
        /// Example: for an Oto order the first report only stores its order and leaves the count at
        /// 1; the second brings it to 0 and fires the event with both orders.
        /// </summary>
        internal override void OnExecutionReport(TallelioClient tallelioClient, OrderExecutionReport executionReport)
        {
            var newOrder = new Order();
            newOrder.Update(executionReport);

            _listReceivedOrder.Add(newOrder);

            _expectedERs--;
            if (_expectedERs == 0)
            {
                tallelioClient.AddReceivedOrders(_listReceivedOrder);
                _canRemoveAfterProcess = true;
                OrderMultilegHandler?.Invoke(this, new OrderMultilegEventHandler { Orders = _listReceivedOrder });
                // The client and the subscribers keep the list instance they were given; the
                // request lets go of its own reference.
                _listReceivedOrder = null;
            }
        }
    }

    /// <summary>
    /// Outlook type with state All for the given account; as a NewsRequestEx it also sends its
    /// request id in tag 923.
    /// </summary>
    public class OutlookReadMessagesRequest : NewsRequestEx
    {
        public static OutlookReadMessagesRequest GenerateOutlookAdditionalRequestMessage(string accountNumber)
        {
            var res = new OutlookReadMessagesRequest
            {
                NewsType = NewsType.NewsTypeValue.Outlook,
                NewsState = NewsState.NewsStateValue.All,
                Account = accountNumber
            };
            return res;
        }
    }
}

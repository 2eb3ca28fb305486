/*
 * Describes an order (account, ISIN, side, type, price and optional limit, quantity, validity,
 * dates and currencies) as a FIX message of type U14 and routes the server's reply to one event.
 * Request.ToByteArray assigns a fresh RequestId and then calls CreateFixMessageBody, which writes
 * that id first and the set fields after it. Because NeedConfirmation is true, a response timer
 * starts after each build. A calculation response, message reject, business reject, disconnect,
 * connection error or missing response each reach OrderCalculateHandler as
 * OrderCalculateEventArgs, with the matching member set.
 */
using System;
using ElteVex.Enums;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    public class OrderCalculate : Request
    {
        #region fields

        /// <summary>
        /// Assigned by Request.ToByteArray just before the body is built, since RequireRequestId
        /// returns true; it stays null until the first build.
        /// </summary>
        private RequestId UserRequestId;

        #endregion

        #region properties

        public string Account;
        public string Isin;
        public OrderSide Side;
        public OrderType Type;
        public double Price;
        public double? ActivationLimit;
        public int? OrderQty;
        public ValidityOrderType ValidityOrderType;
        public string NorsavanTimeInForceType;
        /// <summary>
        /// Optional gross value; when set it is rounded to four decimals like the other double
        /// fields.
        /// </summary>
        public double? GrossValue;

        /// <summary>
        /// Start and end dates are not nullable and are always written, so an unset one goes out as
        /// default(DateTime) in FixDateFormat.
        /// </summary>
        public DateTime StartDate;
        public DateTime EndDate;

        public DdmOrderType NorsavanDdmOrderType;

        public Welralin.CommonUi.DataObjects.Currency QuoteCurrency;
        public Welralin.CommonUi.DataObjects.Currency SettlementCurrency;
        public string NorsavanExchangeShortName;
        #endregion

        #region events
        public event EventHandler<OrderCalculateEventArgs> OrderCalculateHandler;

        #endregion

        #region properties

        protected override bool RequireRequestId
        {
            get
            {
                return true;
            }
        }

        public override RequestId RequestId
        {
            get { return UserRequestId; }
            protected set { UserRequestId=value; }
        }

        internal override bool NeedConfirmation
        {
            get { return true; }
        }

        /// <summary>
        /// Informuje czy metoda powinna być przetwarzana po ponownym nawiązaniu połączenia.
        /// </summary>
        internal override bool CanProcessAfterReconnect
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region public methods

        public OrderCalculate() : base("U14")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // Calling ToString on a null id would throw, so this body must only be built through
            // ToByteArray, which assigns the id first.
            AddFixValue(923, UserRequestId.ToString());

            AddFixValue(1, Account);
            AddFixValue(48, Isin);
            AddFixValue(22, "4");
            AddFixValue(54, Side.ValueToString());
            AddFixValue(40, Type.ValueToString());
            // Price goes through the double overload: it is rounded to four places and printed
            // with a '.' decimal point, e.g. 12.345678 becomes 44=12.3457.
            AddFixValue(44, Price);

            if (ActivationLimit != null)
            {
                // The cast to double picks the rounding overload; passing the nullable value
                // itself would bind to the generic overload and skip rounding.
                AddFixValue(99, (double)ActivationLimit);
            }

            if (OrderQty != null)
            {
                this.AddFixValue(38, ((int)OrderQty));
            }

            if (ValidityOrderType != null)
            {
                AddFixValue(59, ValidityOrderType.ValueToString());
            }

            if (GrossValue != null)
            {
                AddFixValue(10550, (double)GrossValue);
            }

            // Only null is skipped here, so an empty string still sends an empty tag 10585, unlike
            // the exchange name below, which skips empty strings too.
            if (NorsavanTimeInForceType != null)
            {
                AddFixValue(10585, NorsavanTimeInForceType);
            }

            AddFixValue(10604, PrepareFixDate(StartDate));
            AddFixValue(10605, PrepareFixDate(EndDate));

            if (NorsavanDdmOrderType != null)
            {
                AddFixValue(10608, NorsavanDdmOrderType.ValueToString());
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
            // Forwards to the base helpers, which raise OrderCalculateHandler with Disconnect,
            // ConnectionError or LackResponse set; the connection-error path also stops the
            // response timer.
            OnDisconnect(OrderCalculateHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(OrderCalculateHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(OrderCalculateHandler);
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            if (OrderCalculateHandler != null)
            {
                OrderCalculateHandler(this, new OrderCalculateEventArgs { MessageReject = messageReject });
            }
        }

        /// <summary>
        /// Called when a calculation response for this request arrives; the reply is handed to
        /// subscribers unchanged in OrderCalculateResponse.
        /// </summary>
        internal override void OnOrderCalculateResponse(OrderCalculateResponse orderCalculateResponse)
        {
            if (OrderCalculateHandler != null)
            {
                OrderCalculateHandler(this, new OrderCalculateEventArgs { OrderCalculateResponse = orderCalculateResponse });
            }
        }

        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            if (OrderCalculateHandler != null)
            {
                OrderCalculateHandler(this, new OrderCalculateEventArgs { BusinessMessageReject = businessMessageReject });
            }
        }

        #endregion
    }
}

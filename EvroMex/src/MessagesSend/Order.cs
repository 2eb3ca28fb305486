/*
 * Represents a new order sent as message type "D" and then kept in step with the execution reports
 * the server sends about it. CreateFixMessageBody writes the order fields, and
 * AddTypeValidityOrder and AddPrice decide which validity, expiry and price tags apply.
 * OnExecutionReport hands the order and each non-transaction report to TallelioClient. Update
 * copies a report's fields over the order, stores the report for the read-only properties and
 * raises OrderStatusHandler. IsActive and IsArchive classify the order by its last status, and the
 * two CreateOrderCalculate methods turn it into an OrderCalculate.
 */
using System;
using ElteVex.Utils;
using EvroMex.MessagesReceived;
using Welralin.CommonUi.DataObjects;
using ElteVex.Provider;
using ElteVex.Enums;
using ElteVex;

namespace EvroMex.MessagesSend
{
    public class Order : Request
    {
        /// <summary>
        /// Backs RequestId and is written as tag 11.
        /// </summary>
        private RequestId ClientOrderId;

        public string Isin;
        public OrderSide Side;
        public OrderType Type;
        public double OrderQty;
        public ValidityOrderType ValidityOrderType;
        public double? Price;
        public double? ActivationLimit;
        public double? MinQty;
        public double? MaxFloor;
        public DateTime? ExpireTime;
        public DateTime? ExpireDate;
        public DateTime TradeDate;
        public string AccountNumber;
        public DeferredPaymentType Otp;
        public double? NorsavanCollarLow;
        public double? NorsavanCollarHigh;
        public Currency QuoteCurrency;
        public Currency SettlementCurrency;
        public string NorsavanExchangeShortName;

        /// <summary>
        /// Holds the last non-transaction report passed to Update. LeavesQty, Market,
        /// AssetShortName and the other read-only properties read from it and stay null until one
        /// arrives.
        /// </summary>
        private OrderExecutionReport ExecutionReport;

        public event EventHandler<OrderEventArgs> OrderStatusHandler;

        public double? CumQty { get; private set; }
        public override RequestId RequestId
        {
            get
            {
                return ClientOrderId;
            }
            protected set
            {
                ClientOrderId = value;
            }
        }
        /// <summary>
        /// The identifier depends on the conditional order kind. Stop and trailing stop orders give
        /// an empty string, OTO/OCO main orders give the Normetor id, and all others give the
        /// exchange order id. Null until a report has arrived.
        /// </summary>
        public string DdmOrderId
        {
            get
            {
                if (ExecutionReport == null) return null;
                // A missing DDMType is treated as Unknow. That falls to the last branch, which
                // returns the exchange order id from the report.
                var ddmType = ExecutionReport.DDMType?.Value ?? DDMType.DDMTypeValue.Unknow;
                if (ddmType == DDMType.DDMTypeValue.Stop || ddmType == DDMType.DDMTypeValue.TrailingStop)
                {
                    return String.Empty;
                }
                else if (ddmType == DDMType.DDMTypeValue.OtoMain || ddmType == DDMType.DDMTypeValue.OcoMain)
                {
                    // For OTO/OCO main orders, NormetorOrderId must already have been filled by
                    // Update.
                    return NormetorOrderId.Value;
                }
                else
                {
                    return ExecutionReport.NorsavanOrderId;
                }
            }
        }
        public NormetorOrderId NormetorOrderId { get; private set; }
        public string SecondaryOrderId { get; private set; }
        public OrderStatus OrderStatus { get; private set; }
        public double? LeavesQty { get => ExecutionReport?.LeavesQty; }
        public double? GrossTradeAmt { get => ExecutionReport?.GrossTradeAmt; }
        public double? Commission { get => ExecutionReport?.Commision; }
        public DateTime? TransactTime { get => ExecutionReport?.TransactTime; }
        public DDMType DdmType { get => ExecutionReport?.DDMType; }

        /// <summary>
        /// The literal strings "null" and "0" count as a missing secondary id, and the Normetor id is
        /// used instead; that id must be set by then.
        /// </summary>
        public string DisplayOrderId
        {
            get
            {
                if (SecondaryOrderId != null &&
                    SecondaryOrderId != "null" &&
                    SecondaryOrderId != "0")
                {
                    return SecondaryOrderId;
                }
                else
                {
                    return NormetorOrderId.Value;
                }
            }
        }
        public double? NorsavanActPrice { get { return ExecutionReport?.NorsavanActPrice; } }
        public double? ExchangeRate { get { return ExecutionReport?.ExchangeRate; } }
        public Market Market { get { return ExecutionReport?.Market; } }
        public string AssetLongName { get { return ExecutionReport?.SymbolLongName; } }
        public string AssetShortName { get { return ExecutionReport?.SymbolShortName; } }

        protected override bool RequireRequestId
        {
            get
            {
                return true;
            }
        }
        internal override bool NeedConfirmation
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Exposes this order's NormetorOrderId to the base class. It is null until Update takes it
        /// from a report.
        /// </summary>
        protected override NormetorOrderId NormetorId
        {
            get { return NormetorOrderId; }
        }

        public Order() : base("D")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // Tags 55 and 48 both carry the Isin, with the fixed value "4" in tag 22.
            AddFixValue(11, ClientOrderId);
            AddFixValue(55, Isin);
            AddFixValue(48, Isin);
            AddFixValue(22, "4");
            AddFixValue(54, Side.ValueToString());
            AddFixValue(40, Type.ValueToString());
            AddFixValue(38, OrderQty);
            AddTypeValidityOrder();
            AddPrice();
            if (ActivationLimit.HasValue)
                AddFixValue(99, ActivationLimit.Value);
            // MinQty and MaxFloor are cast to int, so a fractional value such as 10.7 is sent as
            // 10.
            if (MinQty.HasValue)
                AddFixValue(110, (int)MinQty);
            if (MaxFloor.HasValue)
                AddFixValue(111, (int)MaxFloor);
            AddFixValue(60, PrepareFixUtcDateTimeNow());
            AddFixValue(1, AccountNumber);
            AddFixValue(10500, Otp.ValueToString());
            if (NorsavanCollarLow.HasValue)
                AddFixValue(10704, NorsavanCollarLow.Value);
            if (NorsavanCollarHigh.HasValue)
                AddFixValue(10705, NorsavanCollarHigh.Value);
            // Currencies and the exchange short name are optional and are written only when set.
            if (QuoteCurrency != null)
                AddFixValue(15, QuoteCurrency.ValueDesc);
            if (SettlementCurrency != null)
                AddFixValue(120, SettlementCurrency.ValueDesc);
            if (!string.IsNullOrEmpty(NorsavanExchangeShortName))
                AddFixValue(10717, NorsavanExchangeShortName);
        }

        /// <summary>
        /// Limit and StopLimit orders send tag 44 only when Price has a value. Peg orders always
        /// send it, with 0 when no price is given. Every other order type sends no price tag.
        /// </summary>
        private void AddPrice()
        {
            var type = Type.Value;
            if (type == OrderType.ValueType.Limit || type == OrderType.ValueType.StopLimit)
            {
                if (Price.HasValue)
                {
                    AddFixValue(44, Price.Value);
                }
            }
            else if (type == OrderType.ValueType.Peg)
            {
                if (Price.HasValue)
                {
                    AddFixValue(44, Price.Value);
                }
                else
                {
                    AddFixValue(44, 0);
                }
            }
        }

        private void AddTypeValidityOrder()
        {
            // Tag 59 is written only when a validity type is set, but TradeDate goes to tag 75 in
            // every case.
            if (ValidityOrderType != null)
                AddFixValue(59, ValidityOrderType.ValueToString());

            AddFixValue(75, PrepareFixDate(TradeDate));

            if (ValidityOrderType != null)
            {
                // Expiry is sent only for GTD validity, and ExpireTime wins over ExpireDate. With
                // both set, only tag 126 is written, converted with _gpwTimeZone. With only a date
                // set, tag 432 is written.
                if (ExpireTime != null || ExpireDate != null)
                {
                    if (ValidityOrderType.Value == ValidityOrderType.ValidityOrderValue.GTD)
                    {
                        if (ExpireTime != null)
                            AddFixValue(126, PrepareFixUtcDateTime(ExpireTime.Value, _gpwTimeZone));
                        else if (ExpireDate != null)
                            AddFixValue(432, PrepareFixDate(ExpireDate.Value));
                    }
                }
            }
        }

        #region internal

        internal void Update(OrderExecutionReport executionReport)
        {
            // Transaction reports are ignored here, leaving the order's state and its handler
            // untouched.
            if (executionReport.IsTransactionReport())
                return;

            // NormetorOrderId and SecondaryOrderId are set only while still null, so the first
            // report that carries them fixes them. Isin is filled only when blank. Every field
            // below is overwritten by each report.
            if (NormetorOrderId == null)
            {
                NormetorOrderId = executionReport.NormetorOrderId;
            }
            if (SecondaryOrderId == null)
            {
                SecondaryOrderId = executionReport.SecondaryOrderId;
            }
            if (String.IsNullOrWhiteSpace(Isin))
            {
                Isin = executionReport.Isin;
            }
            Side = executionReport.OrderSide;
            Type = executionReport.OrderType;
            OrderQty = executionReport.OrderQty;
            ValidityOrderType = executionReport.ValidityOrderType;
            Price = executionReport.Price;
            ActivationLimit = executionReport.ActivationLimit;
            MinQty = executionReport.MinQty;
            MaxFloor = executionReport.MaxFloor;
            ExpireTime = executionReport.ExpireTime;
            ExpireDate = executionReport.ExpireDate;
            TradeDate = executionReport.TradeDate;
            AccountNumber = executionReport.AccountNumber;
            Otp = executionReport.Otp;
            CumQty = executionReport.CumQty;
            OrderStatus = executionReport.OrderStatus;
            QuoteCurrency = executionReport.QuoteCurrency;
            SettlementCurrency = executionReport.SettlementCurrency;
            // The report is stored before the handler runs, so subscribers that read LeavesQty,
            // DdmOrderId and similar properties see the new values.
            ExecutionReport = executionReport;
            OrderStatusHandler?.Invoke(this, new OrderEventArgs { OrderExecutionReport = executionReport });
        }

        public bool IsActiveFuture(string accountNumber)
        {
            // Counts as future-active when the trade date is after today and the order is active
            // on the given account. toToday is false here because the date check already covers
            // it.
            return TradeDate.Date > DateTime.Today && IsActive(accountNumber, false);
        }

        public bool IsActive(string accountNumber, bool toToday)
        {
            // An order with no account never matches. The account comparison uses string.Equals,
            // which is ordinal and case-sensitive.
            if (String.IsNullOrWhiteSpace(AccountNumber))
                return false;
            if (!AccountNumber.Equals(accountNumber))
                return false;

            return IsActive(toToday);
        }

        private bool IsActive(bool toToday)
        {
            if (OrderStatus != null)
            {
                switch (OrderStatus.Value)
                {
                    case OrderStatus.OrderStatusValue.New:
                    case OrderStatus.OrderStatusValue.PartiallyExecuted:
                    case OrderStatus.OrderStatusValue.CancelWaiting:
                    case OrderStatus.OrderStatusValue.NewWaiting:
                    case OrderStatus.OrderStatusValue.ModificationWaiting:
                        // With toToday set, an active status counts only when the trade date is
                        // today or earlier. For example, a New order dated tomorrow is active with
                        // toToday false but not with toToday true.
                        if (!toToday || (toToday && TradeDate.Date <= DateTime.Today))
                            return true;
                        break;
                }
            }
            // A null status, or any status not listed above, is not active.
            return false;
        }

        public bool IsArchive(string accountNumber)
        {
            if (String.IsNullOrWhiteSpace(AccountNumber))
                return false;
            if (!AccountNumber.Equals(accountNumber))
                return false;

            return IsArchive();
        }

        public bool IsArchive()
        {
            // Executed, Canceled, Rejected and Expired count as archive. A null or any other
            // status returns false, so an order can be neither active nor archived.
            if (OrderStatus != null)
            {
                switch (OrderStatus.Value)
                {
                    case OrderStatus.OrderStatusValue.Executed:
                    case OrderStatus.OrderStatusValue.Canceled:
                    case OrderStatus.OrderStatusValue.Rejected:
                    case OrderStatus.OrderStatusValue.Expired:
                        return true;
                }
            }
            return false;
        }

        public OrderCalculate CreateOrderCalculate()
        {
            // An instrument counts as foreign only when NorsavanExchangeShortName is set and
            // SymbolsTools treats its market as foreign. For any other instrument, currencies,
            // exchange, validity and time-in-force type are left null.
            bool isForeignInstrument = !string.IsNullOrEmpty(NorsavanExchangeShortName) && SymbolsTools.IsFromForeign(new Market(NorsavanExchangeShortName));
            // Price falls back to 0, and EndDate falls back to TradeDate when no expiry date is
            // set. OrderQty is truncated to int, so 12.9 becomes 12.
            OrderCalculate orderCalculate = new OrderCalculate()
            {
                Account = AccountNumber,
                Isin = Isin,
                Side = Side,
                Type = Type,
                Price = Price ?? 0,
                ActivationLimit = ActivationLimit,              
                OrderQty = (int)OrderQty,
                StartDate = TradeDate,
                EndDate = ExpireDate ?? TradeDate,         
                QuoteCurrency = isForeignInstrument ? QuoteCurrency : null,
                SettlementCurrency = isForeignInstrument?SettlementCurrency : null,
                NorsavanExchangeShortName = isForeignInstrument ? NorsavanExchangeShortName : null,
                ValidityOrderType = isForeignInstrument ? ValidityOrderType : null,
                NorsavanTimeInForceType = isForeignInstrument ? this.GetNorsavanTimeInForceType(): null
            };
            return orderCalculate;
        }

        public OrderCalculate CreateOrderCalculateBeforeSetOrder(double? grossValue)
        {        
            bool isForeignInstrument = !string.IsNullOrEmpty(NorsavanExchangeShortName) && SymbolsTools.IsFromForeign(new Market(NorsavanExchangeShortName));

            // Unlike CreateOrderCalculate, this leaves OrderQty unset and passes the caller's
            // grossValue instead.
            OrderCalculate orderCalculate = new OrderCalculate()
            {
                Account = AccountNumber,
                Isin = Isin,
                Side = Side,
                Type = Type,
                Price = Price ?? 0,
                ActivationLimit = ActivationLimit,
                StartDate = TradeDate,
                EndDate = ExpireDate ?? TradeDate,
                GrossValue = grossValue,
                QuoteCurrency = isForeignInstrument ? QuoteCurrency : null,
                SettlementCurrency = isForeignInstrument ? SettlementCurrency : null,              
                NorsavanExchangeShortName = isForeignInstrument ? NorsavanExchangeShortName : null,
                ValidityOrderType = isForeignInstrument ? ValidityOrderType : null,
                NorsavanTimeInForceType = isForeignInstrument ? this.GetNorsavanTimeInForceType() : null
            };
            return orderCalculate;
        }

        internal string GetNorsavanTimeInForceType()
        {
            // Returns "D" for GTD with an expiry date, "T" for GTD with only an expiry time, and
            // null otherwise. Unlike AddTypeValidityOrder, the date takes precedence here when
            // both are set.
            if(this.ValidityOrderType !=null && this.ValidityOrderType.Value == ValidityOrderType.ValidityOrderValue.GTD)
            {
                if (ExpireDate == null && ExpireTime == null)
                    return null;
                else if (ExpireDate != null)
                    return "D";
                else
                    return "T";
            }
            return null;
        }

        internal override void OnDisconnect()
        {
            // Disconnect, connection error and missing response each go to the matching base
            // helper with OrderStatusHandler.
            OnDisconnect(OrderStatusHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(OrderStatusHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(OrderStatusHandler);
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            OrderStatusHandler?.Invoke(this, new OrderEventArgs { MessageReject = messageReject });
        }
        internal override void OnExecutionReport(TallelioClient tallelioClient, OrderExecutionReport executionReport)
        {
            // Transaction reports are skipped. Any other report registers this order with the
            // client, and the client is then asked to notify and update it with the report.
            if (executionReport.IsTransactionReport())
                return;

            tallelioClient.AddReceivedOrder(this);
            tallelioClient.NotifyAndUpdateOrder(executionReport, this);
        }

        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            OrderStatusHandler?.Invoke(this, new OrderEventArgs { BusinessMessageReject = businessMessageReject });
        }

        #endregion
    }
}

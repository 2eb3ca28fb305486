/*
 * Builds an execution report for one order from its fields. These cover identifiers, status,
 * quantities, prices, dates, currencies and conversion data, paging data for mass status replies,
 * and several Norsavan activation values. ParseSpecificField stores each field in its property.
 * Fields 17 and 150 both call TrySetTrarnsactionExecutionId, so the numeric execution id is set
 * whichever of the two arrives last. TransOrderNumber and IsTransactionReport derive values from
 * the parsed fields, and Process passes the report to MessageProcessor.OnExecutionReport.
 */
using Welralin.CommonUi.DataObjects;
using System;
using ElteVex;
using ElteVex.Enums;
using GpwOrderType = ElteVex.Enums.OrderType;

namespace EvroMex.MessagesReceived
{
    public class OrderExecutionReport : Answer
    {
        public RequestId ClientOrderId { get; private set; }

        public OrderStatus OrderStatus { get; private set; }

        public ExecutionType ExecutionType { get; private set; }

        public NormetorOrderId NormetorOrderId { get; private set; }

        public string SecondaryOrderId { get; private set; }

        public string ExecutionId { get; private set; }

        /// <summary>
        /// Non-nullable, so it stays 0 when the report carries no 14 field; LeavesQty behaves the
        /// same without 151.
        /// </summary>
        public double CumQty { get; private set; }

        public double LeavesQty { get; private set; }

        public string Isin { get; private set; }

        /// <summary>
        /// Defaults to the GPW market set in the constructor and is replaced only by a 10717 field.
        /// </summary>
        public Market Market { get; private set; }

        /// <summary>
        /// Stays DateTime.MinValue when no 75 field arrives, unlike the nullable dates below.
        /// </summary>
        public DateTime TradeDate { get; private set; }

        public string AccountNumber { get; private set; }

        public double OrderQty { get; private set; }

        public GpwOrderType OrderType { get; private set; }

        public OrderSide OrderSide { get; private set; }

        public ValidityOrderType ValidityOrderType { get; private set; }

        public double? Commision { get; private set; }

        public double? GrossTradeAmt { get; private set; }

        public double? NetMoney { get; private set; }

        public DateTime? SettlDate { get; private set; }
        
        public DateTime? TransactTime { get; private set; }

        public double? LastQty { get; private set; }

        public double? LastPx { get; private set; }

        public double? Price { get; private set; }

        public double? ActivationLimit { get; private set; }

        public DateTime? ExpireDate { get; private set; }

        public DateTime? ExpireTime { get; private set; }

        public double? MinQty { get; private set; }

        public double? MaxFloor { get; private set; }

        public DeferredPaymentType Otp { get; private set; }

        public Currency QuoteCurrency { get; private set; }

        public Currency SettlementCurrency { get; private set; }

        // Przewalutowanie
        public Currency ExchangeCurrencyFrom { get; private set; }

        public Currency ExchangeCurrencyTo { get; private set; }

        public double? SettlementCurrentAmount { get; private set; }

        public double? ExchangeRate { get; private set; }

        public double? Fee { get; private set; }

        public string SymbolLongName { get; private set; }

        public string SymbolShortName { get; private set; }

        internal bool ReceiveAllPages { get; private set; }

        /// <summary>
        /// Set from field 584. Together with TotalNumberReports, LastRptRequested and
        /// ReceiveAllPages, it carries paging data for mass status replies.
        /// </summary>
        internal RequestId MassStatusRequestId { get; private set; }

        internal int? TotalNumberReports { get; private set; }

        internal bool? LastRptRequested { get; private set; }

        public DDMType DDMType { get; private set; }

        public string NorsavanOrderId { get; private set; }

        public double? NorsavanActPrice { get; private set; }

        public double? NorsavanActCondition { get; private set; }

        public bool? NorsavanActPercent { get; private set; }

        public double? NorsavanActPriceStart { get; private set; }

        public double? NorsavanTrailQuotation { get; private set; }

        /// <summary>
        /// Numeric form of ExecutionId. It is set only for transaction reports whose ExecutionId
        /// parses as a long, and stays 0 otherwise.
        /// </summary>
        public long TrarnsExecutionId { get; private set; }
        
        /// <summary>
        /// Returns SecondaryOrderId when it is non-empty, else the NormetorOrderId text, else an
        /// empty string. Example: an empty SecondaryOrderId with NormetorOrderId set gives that
        /// id's text.
        /// </summary>
        public string TransOrderNumber
        {
            get
            {
                if (!string.IsNullOrEmpty(SecondaryOrderId))
                    return SecondaryOrderId;
                else
                    return this.NormetorOrderId?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Passes "8" to Answer and presets Market, so a report without 10717 still has one.
        /// </summary>
        public OrderExecutionReport() : base("8")
        {
            Market = ElteVex.Provider.SymbolsTools.GPWMarket;
        }

        /// <summary>
        /// Each case stores one field. True means the code was handled here; false means it has no
        /// case here, apart from the two exceptions noted below.
        /// </summary>
        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 1: // account
                    AccountNumber = value;
                    break;

                case 11:                    // ClOrdId
                    ClientOrderId = new RequestId(value);
                    break;

                case 12:                    // Commission
                    Commision = FixValueParser.ParseDouble(value);
                    break;

                case 14:                    // CumQty
                    CumQty = FixValueParser.ParseDouble(value);
                    break;

                // The execution id and type can arrive in either order. This attempt succeeds only
                // if a 150 field has already marked the report as a transaction.
                case 17:                    //ExecId
                    ExecutionId = value;
                    TrySetTrarnsactionExecutionId();
                    break;

                case 31:
                    LastPx = FixValueParser.ParseDouble(value);
                    break;

                case 32:
                    LastQty = FixValueParser.ParseDouble(value);
                    break;

                case 37:
                    NormetorOrderId = new NormetorOrderId(value);
                    break;

                case 38:
                    OrderQty = FixValueParser.ParseDouble(value);
                    break;

                case 39:                    // OrderStatus
                    OrderStatus = OrderStatus.FromString(value);
                    break;

                // Unlike most cases, this returns false after setting OrderType, so the field is
                // still reported as not handled here.
                case 40:                    // OrdType
                    OrderType = GpwOrderType.FromString(value);
                    return false;

                // Same as 40: Price is stored, but the method returns false.
                case 44:
                    Price = FixValueParser.ParseDouble(value);
                    return false;

                case 48:                    // SecurityID
                    Isin = value;
                    break;

                // Overrides the GPW default set in the constructor.
                case 10717:                    // Market
                    Market = new Market(value);
                    break;

                case 54:
                    OrderSide = OrderSide.FromString(value);
                    break;

                case 55: // SymbolLongName
                    SymbolLongName = value;
                    break;

                case 59:                    // TimeInForce
                    ValidityOrderType = ValidityOrderType.FromString(value);
                    break;

                case 60:
                    TransactTime = FixValueParser.ParseDateTime(value);
                    break;

                case 64:
                    SettlDate = FixValueParser.ParseDate(value);
                    break;

                case 75:
                    TradeDate = FixValueParser.ParseDate(value);
                    break;

                case 99:                    // ActivationLimit
                    ActivationLimit = FixValueParser.ParseDouble(value);
                    break;

                case 110:                    // MinQty
                    MinQty = FixValueParser.ParseDouble(value);
                    break;

                case 111:                    // MaxFloor
                    MaxFloor = FixValueParser.ParseDouble(value);
                    break;

                case 118:                    // NetMoney
                    NetMoney = FixValueParser.ParseDouble(value);
                    break;

                case 126:
                    ExpireTime = FixValueParser.ParseUtcDateTime(value);
                    break;

                // Second chance for the numeric id: if 17 was already parsed, a transaction type
                // now sets TrarnsExecutionId. Example: 17 = "12345", then a 150 marking a
                // transaction, gives 12345.
                case 150:
                    ExecutionType = ExecutionType.FromString(value);
                    TrySetTrarnsactionExecutionId();
                    break;

                case 151:
                    LeavesQty = FixValueParser.ParseDouble(value);
                    break;

                case 198:
                    SecondaryOrderId = value;
                    break;

                case 381:
                    GrossTradeAmt = FixValueParser.ParseDouble(value);
                    break;

                case 432:
                    ExpireDate = FixValueParser.ParseDate(value);
                    break;

                case 455: // SymbolShortName
                    SymbolShortName = value;
                    break;

                case 584:
                    MassStatusRequestId = new RequestId(value);
                    break;

                // int.Parse throws on a non-numeric total rather than leaving it null.
                case 911:
                    TotalNumberReports = int.Parse(value);
                    break;

                case 912:
                    LastRptRequested = FixValueParser.ParseBool(value);
                    break;

                case 10500:                 // OTP
                    Otp = DeferredPaymentType.FromString(value);
                    break;

                case 10572:
                    ReceiveAllPages = FixValueParser.ParseBool(value);
                    break;

                case 10574:
                    NorsavanActPrice = FixValueParser.ParseDouble(value);
                    break;

                case 10575:
                    NorsavanActCondition = FixValueParser.ParseDouble(value);
                    break;

                // Anything but "P" is stored as false, so a present field never leaves the value
                // null.
                case 10576:
                    NorsavanActPercent = (value == "P");
                    break;

                case 10602:
                    DDMType = DDMType.FromString(value);
                    break;

                case 10603:
                    NorsavanOrderId = value;
                    break;

                case 10606:
                    NorsavanActPriceStart = FixValueParser.ParseDouble(value);
                    break;

                case 10607:
                    NorsavanTrailQuotation = FixValueParser.ParseDouble(value);
                    break;

                case 15:
                    QuoteCurrency = Currency.FromCurrencyString(value);
                    break;

                case 120:
                    SettlementCurrency = Currency.FromCurrencyString(value);
                    break;

                case 10718:
                    ExchangeCurrencyFrom = Currency.FromCurrencyString(value);
                    break;

                case 10719:
                    ExchangeCurrencyTo = Currency.FromCurrencyString(value);
                    break;

                case 119:
                    SettlementCurrentAmount = FixValueParser.ParseDouble(value);
                    break;

                case 10720:
                    ExchangeRate = FixValueParser.ParseDouble(value);
                    break;

                case 10723:
                    Fee = FixValueParser.ParseDouble(value);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// False when no 150 field has been parsed.
        /// </summary>
        public bool IsTransactionReport()
        {
            return ExecutionType != null && ExecutionType.Value == ExecutionType.ExecutionTypeValue.Transaction;
        }

        internal override void Process()
        {
            MessageProcessor.OnExecutionReport(this);
        }

        /// <summary>
        /// Runs after both 17 and 150. It sets the id only when the report is a transaction and
        /// ExecutionId is non-empty and parses as a long. A non-numeric id leaves the current
        /// value, which is 0 by default.
        /// </summary>
        private void TrySetTrarnsactionExecutionId()
        {
            long l;
            if (IsTransactionReport() && !string.IsNullOrEmpty(ExecutionId) && long.TryParse(ExecutionId, out l))
                TrarnsExecutionId = l;
        }
    }
}

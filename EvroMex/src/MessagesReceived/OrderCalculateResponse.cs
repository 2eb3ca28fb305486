/*
 * Collects the result of an order calculation from its fields: price, quantities, commission,
 * gross and net values, interest, collar bounds, and a set of exchange rates. The rates are built
 * through a three-field sequence: 10724 opens the set, 10725 names a rate, and 10726 supplies its
 * value. ParseSpecificField fills the properties field by field. NorsavanQtnValue derives a single
 * rate from whatever was received, and Process passes the object to
 * MessageProcessor.OnOrderCalculateResponse.
 */
using Welralin.CommonUi.DataObjects;

namespace EvroMex.MessagesReceived
{
    public class OrderCalculateResponse : Answer
    {
        /// <summary>
        /// Rate type from the latest 10725 field. It selects which ExchangeRates slot the following
        /// 10726 value fills.
        /// </summary>
        string _typeExchangeRate;

        public RequestId UserRequestId { get; private set; }

        public double Price { get; private set; }

        public int OrderQty { get; private set; }

        public double? Commission { get; private set; }

        public double? NorsavanGrossValue { get; private set; }

        public double? NorsavanNetValue { get; private set; }

        public double? NorsavanSecInterests { get; private set; }

        public double? CumQty { get; private set; }

        public double? NorsavanCollarLow { get; private set; }

        public double? NorsavanCollarHigh { get; private set; }

        public SecInfoResponse.ExchangeRate ExchangeRates { get; private set; }

        /// <summary>
        /// Picks the first rate present, in the order BuyDate, SellDate, BuySession, SellSession.
        /// It is null only when no 10724 field created ExchangeRates. If the set exists but none of
        /// its rates was filled, the last step yields 0. Example: BuyDate missing and SellDate 4.21
        /// gives 4.21.
        /// </summary>
        public double? NorsavanQtnValue
        {
            get
            {
                if (ExchangeRates == null)
                    return null;

                var value = ExchangeRates.BuyDate;
                if (!value.HasValue)
                {
                    value = ExchangeRates.SellDate;
                    if (!value.HasValue)
                    {
                        value = ExchangeRates.BuySession;
                        if (!value.HasValue)
                            value = ExchangeRates.SellSession.GetValueOrDefault();
                    }
                }

                return value;
            }
        }

        public OrderCalculateResponse()
            : base("U15")
        {}

        /// <summary>
        /// Each case stores one field and returns true; codes with no case return false.
        /// </summary>
        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 12:
                    Commission = FixValueParser.ParseDouble(value);
                    break;

                case 14:
                    CumQty = FixValueParser.ParseDouble(value);
                    break;

                case 38:
                    // int.Parse throws on a fractional or non-numeric quantity.
                    OrderQty = int.Parse(value);
                    break;

                case 44:
                    Price = FixValueParser.ParseDouble(value);
                    break;

                case 923:
                    UserRequestId = new RequestId(value);
                    break;

                case 10550:
                    NorsavanGrossValue = FixValueParser.ParseDouble(value);
                    break;

                case 10552:
                    NorsavanNetValue = FixValueParser.ParseDouble(value);
                    break;

                case 10564:
                    NorsavanSecInterests = FixValueParser.ParseDouble(value);
                    break;

                case 10704:
                    NorsavanCollarLow = FixValueParser.ParseDouble(value);
                    break;

                case 10705:
                    NorsavanCollarHigh = FixValueParser.ParseDouble(value);
                    break;

                // Starts a fresh rate set and drops any earlier one. It must come before any 10726
                // value, because that value is written into this object.
                case 10724:
                    ExchangeRates = new SecInfoResponse.ExchangeRate();
                    break;

                case 10725:
                    _typeExchangeRate = value;
                    break;

                // The value goes into the slot named by the last 10725 type. An unknown type
                // returns false and stores nothing.
                case 10726:
                    switch (_typeExchangeRate)
                    {
                        case "QTNBLKSB":
                            ExchangeRates.BuySession = FixValueParser.ParseDouble(value);
                            break;
                        case "QTNBLKDB":
                            ExchangeRates.BuyDate = FixValueParser.ParseDouble(value);
                            break;
                        case "QTNBLKSS":
                            ExchangeRates.SellSession = FixValueParser.ParseDouble(value);
                            break;
                        case "QTNBLKDS":
                            ExchangeRates.SellDate = FixValueParser.ParseDouble(value);
                            break;
                        default:
                            return false;
                    }
                    break;
                    
                default:
                    return false;
            }
            return true;
        }

        internal override void Process()
        {
            MessageProcessor.OnOrderCalculateResponse(this);
        }
    }
}

using System.Collections.Generic;
using System;
using ElteVex;
using TIntArray = System.Int32[];
using TStringArray = System.String[];
using EvroMex.MessagesReceived;
using ElteVex.Enums;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Reply on SecurityInfoRequest.
    /// </summary>
    public class SecInfoResponse : Answer
    {
        /// <summary>
        /// Original request Id token.
        /// </summary>
        public RequestId UserRequestId { get; private set; }
        /// <summary>
        /// Exchange rate for brokers security (%).
        /// </summary>
        public double? B110 { get; private set; }
        /// <summary>
        /// Exchange rate for brokers security (%).
        /// </summary>
        public double? B120 { get; private set; }
        /// <summary>
        /// Taxation for capital gains (%).
        /// </summary>
        public double? BSCZ { get; private set; }
        /// <summary>
        /// Referencing to previous closing price, F5=0, instrument has 'day' price step, instrument not susp.
        /// </summary>
        public double? BWPB { get; private set; }
        /// <summary>
        /// Referencing to previous closing price, F5=0, instrument has 'day' price step, instrument not susp.
        /// </summary>
        public double? BWPS { get; private set; }
        /// <summary>
        /// Specifies blokady kursowe.
        /// </summary>
        public ExchangeRate ExchangeRates { get; private set; }
        /// <summary>
        /// Price steps.
        /// </summary>
        public StepsQuotes StepsQuotes { get; private set; }
        /// <summary>
        /// Avalible order types.
        /// </summary>
        public List<AvalibleOrderType> AvalibleOrderTypes { get; private set; }

        /// <summary>
        /// Type of deferred payment.
        /// </summary>
        public DeferredPayment DeferredPaymentType { get; private set; }
        /// <summary>
        /// Quated instrument trade date.
        /// </summary>
        public DateTime? TradeDate { get; private set; }
        /// <summary>
        /// Quated instrument expiration date.
        /// </summary>
        public DateTime? ExpireDate { get; private set; }
        /// <summary>
        /// Avaliable validity values for page and request.
        /// </summary>
        public List<ValidityOrderType> AvaliableValidityOrderType { get; private set; }
        /// <summary>
        /// Session default(used while placing request) value.
        /// </summary>
        public ValidityOrderType NorsavanDefaultTimeInForce { get; private set; }
        
        /// <summary>
        /// Extended valitity type values.
        /// </summary>
        public ValidityTypeEx ValidityType { get; private set; }

        /// <summary>
        /// Not null only if this instrument is activation target.
        /// </summary>
        public bool? NorsavanActPercent { get; private set; }
        /// <summary>
        /// Not null only if NorsavanActPercent is not null and NorsavanActPercent is false.
        /// </summary>
        public double? NorsavanActConditionMin{ get; private set; }
        public double? NorsavanActConditionStep{ get; private set; }

        /// <summary>
        /// Session open time. Max time, if there are exchange sessions by instument.
        /// </summary>
        public DateTime? NorsavanOpenTime { get; private set; }
        /// <summary>
        /// Session close time
        /// </summary>
        public DateTime? NorsavanCloseTime { get; private set; }

        /// <summary>
        /// Collar down.
        /// </summary>
        public double? NorsavanCollarLow { get; private set; }
        /// <summary>
        /// Collar up.
        /// </summary>
        public double? NorsavanCollarHigh { get; private set; }

        /// <summary>
        /// ClosingPrice
        /// </summary>
        public double? ClosingPrice { get; private set; }

		/// <summary>
		/// Creates a new message.
		/// </summary>
		public SecInfoResponse()
        : base("U17")
		{
		}

        /// <summary>
        /// Defaults to Day so a 10504 flag seen before any TimeInForce tag still sets a defined
        /// default.
        /// </summary>
        ValidityOrderType _lastTimeInForce = (ValidityOrderType)ValidityOrderType.ValidityOrderValue.Day;
        String _lastMDEntryType = String.Empty;

        /// <summary>
        /// Parses a message.
        /// </summary>
        /// <param name="code">Tag.</param>
        /// <param name="value">Value.</param>
        /// <returns>True if the message is parsed.</returns>
        protected override bool ParseSpecificField(int code, string value)
		{
			// Several tags depend on earlier ones in the stream: 10570 must precede OrdType, 10581
			// must precede TimeInForce, 10566 must precede 10569, 10724 must precede 10726, and
			// 703 must precede 704.
			switch (code)
			{
				// Remembers the newest order type so a following 10611 applies to it.
				case FixDefines.TagOrdType:
					_currentAvalibleOrderType = new AvalibleOrderType
                                                    {
                                                        Type = EnumTools.EnumerationType<OrderType, OrderType.ValueType>.FromString(value)
                                                    };
					AvalibleOrderTypes.Add(_currentAvalibleOrderType);
					return true;

				// Remembers the latest validity so 10504 and 10585 that follow refer to it.
				case FixDefines.TagTimeInForce:
					_lastTimeInForce = EnumTools.EnumerationType<ValidityOrderType, ValidityOrderType.ValidityOrderValue>.FromString(value);
					AvaliableValidityOrderType.Add(_lastTimeInForce);
					return true;

				case FixDefines.TagTradeDate:
                    TradeDate = FixValueParser.ParseDate(value);
                    return true;

				case FixDefines.TagExpireDate:
                    ExpireDate = FixValueParser.ParseDate(value);
                    return true;

				case 703:
					_typeBankAmount = value;
					return true;

				// The property to set is chosen by the type name from the preceding 703.
				case 704:
					SetProperty(_typeBankAmount, value);
					return true;

				case 923:
					UserRequestId = new RequestId(value);
					return true;

				case 10500:
					DeferredPaymentType = EnumTools.EnumerationType<DeferredPayment, DeferredPayment.DeferredPaymentValue>.FromString(value);
                    return true;

				// Only a leading 'Y' marks the preceding validity as the session default; an empty
				// value is ignored.
				case 10504:
					if (value.Length > 0 && value[0] == 'Y')
					{
						NorsavanDefaultTimeInForce = _lastTimeInForce;
					}
					return true;

				// Repeated 10566 tags keep the existing steps instead of clearing them.
				case 10566:
					if (StepsQuotes == null)
						StepsQuotes = new StepsQuotes();
					return true;

				// A step is built across three tags: 10567 min, 10568 max, then 10569 tick, which
				// stores it. A 10568 or 10569 without a prior 10567 reaches a null step.
				case 10567:
					_step = new StepsQuotes.Step { MinValue = FixValueParser.ParseDouble(value) };
					return true;

				case 10568:
					_step.MaxValue = FixValueParser.ParseDouble(value);
					return true;

				case 10569:
					_step.Tick = FixValueParser.ParseDouble(value);
                    StepsQuotes.AddStep(_step);
					return true;

				case 10570:
					AvalibleOrderTypes = new List<AvalibleOrderType>();
					return true;

				// True for "P", false for any other value; either way the property stops being
				// null.
				case 10576:
					NorsavanActPercent = (value == "P");
					return true;

				case 10581:
					AvaliableValidityOrderType = new List<ValidityOrderType>();
					return true;

				// Marks whether the next 10584 is the open time ("M") or the close time (anything
				// else).
				case 10583:
					OpenTime = (value == "M");
					return true;

				// A time with no preceding 10583 is dropped, and the marker is cleared so each
				// 10583 covers one time only.
				case 10584:
					if (OpenTime.HasValue)
					{
						if (OpenTime.Value)
						{
							NorsavanOpenTime = FixValueParser.ParseTimeHM(value);
						}
						else
						{
							NorsavanCloseTime = FixValueParser.ParseTimeHM(value);
						}
					}
					OpenTime = null;
					return true;

				// Flags add up, so a "D" and a "T" in one message give Both.
				case 10585:
					if (value == "D")
						ValidityType |= ValidityTypeEx.ToDay;
					else if (value == "T")
					{
						ValidityType |= ValidityTypeEx.ToTime;
						// A to-time validity turns the latest GTD into ForceGTDTime; a GTD after
						// this tag is not changed.
						if (_lastTimeInForce.Value == ValidityOrderType.ValidityOrderValue.GTD)
							_lastTimeInForce = (ValidityOrderType)ValidityOrderType.ValidityOrderValue.ForceGTDTime;
					}
					return true;

				case 10609:
					NorsavanActConditionMin = FixValueParser.ParseDouble(value);
					return true;

				case 10610:
					NorsavanActConditionStep = FixValueParser.ParseDouble(value);
                    return true;

                // Order-type tags may carry this flag; without a prior OrdType it is ignored.
                case 10611:
                    if (_currentAvalibleOrderType != null)
                        _currentAvalibleOrderType.IsAvailableForSubOrder = value == "Y";
                    return true;

                case 10704:
                    NorsavanCollarLow = FixValueParser.ParseDouble(value);
                    return true;

                case 10705:
                    NorsavanCollarHigh = FixValueParser.ParseDouble(value);
                    return true;

                case 10724:
                    ExchangeRates = new ExchangeRate();
                    return true;

				case 10725:
					_typeExchangeRate = value;
					return true;

                // The rate kind comes from the preceding 10725; an unknown kind returns false and
                // the value is not stored.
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
                    return true;

                case FixDefines.TagMDEntryType:
                    _lastMDEntryType = value;
                    return true;

                // Only an entry of MDEntryType "5" sets ClosingPrice; other entry prices are
                // consumed and ignored.
                case 271:
                    if (_lastMDEntryType == "5")
                        ClosingPrice = FixValueParser.ParseDouble(value);
                    return true;

				default:
					return false;
			}
		}

		internal override void Process()
		{
			MessageProcessor.OnSecInfoResponse(this);
		}

		/// <summary>
		/// Specifies avaliable order for security.
		/// </summary>
		public class AvalibleOrderType
        {
            public OrderType Type;
            public bool? IsAvailableForSubOrder;
        }

        /// <summary>
        /// TourRates.
        /// </summary>
        public class ExchangeRate
        {
            public double? BuySession;
            public double? BuyDate;
            public double? SellSession;
            public double? SellDate;

            /// <summary>
            /// Merges only the rates present in other, so a partial update keeps the earlier
            /// values.
            /// </summary>
            public void Update(ExchangeRate other)
            {
                if (other.BuySession != null)
                    BuySession = other.BuySession;
                if (other.BuyDate != null)
                    BuyDate = other.BuyDate;
                if (other.SellSession != null)
                    SellSession = other.SellSession;
                if (other.SellDate != null)
                    SellDate = other.SellDate;
            }
        }

        /// <summary>
        /// Extended type of validity.
        /// </summary>
        [Flags]
        public enum ValidityTypeEx : int
        {
            /// <summary>
            /// Any type is not valid.
            /// </summary>
            None,
            /// <summary>
            /// Validity to day.
            /// </summary>
            ToDay = 1,
            /// <summary>
            /// Validity to time.
            /// </summary>
            ToTime = 2,
            /// <summary>
            /// Both types are valid.
            /// </summary>
            Both = ToDay | ToTime,
            // Names the order screens use
            day = ToDay, AllowToday = ToDay, fixedDate = ToTime, AllowHigherDate = ToTime
        }

        string _typeBankAmount;
        string _typeExchangeRate;

        StepsQuotes.Step _step;

        AvalibleOrderType _currentAvalibleOrderType;

        bool? OpenTime;
    }
}

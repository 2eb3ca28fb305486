/*
 * Represents the rejection of a cancel or replace request. It parses the order identifiers,
 * status, reject reason and text, plus which kind of request was rejected. Process then forwards
 * it to MessageProcessor.OnOrderCancelReject.
 */
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using System;

namespace EvroMex.MessagesReceived
{
    public class OrderCancelReject : Answer
    {
        public RequestId ClientOrderId { get; private set; }

        public NormetorOrderId NormetorOrderId { get; private set; }

        public OrderStatus OrderStatus { get; private set; }

        //True - cancelling, False - when replacing
        public bool Cancelling { get; private set; }

        public int CancellingReason { get; private set; }

        public string Message { get; private set; }

        public OrderCancelReject()
            : base("9")
        {}

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 11:
                    ClientOrderId = new RequestId(value);
                    break;

                case 37:
                    NormetorOrderId = new NormetorOrderId(value);
                    break;

                case 39:
                    OrderStatus = OrderStatus.FromString(value);
                    break;

                // int.Parse throws on a non-numeric reason code.
                case 102:
                    CancellingReason = int.Parse(value);
                    break;

                case 434:
                    ParseSourseRejection(value);
                    break;

                // A text of "0" is replaced by the localized message stored under
                // ":OrderCancelReject"; any other text is kept as sent.
                case 355:
                    if (value == "0")
                        Message = AppDictionary.Instance[":OrderCancelReject"];
                    else
                        Message = value;
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Maps "1" to cancelling and "2" to replacing. Any other value throws ArgumentException
        /// instead of picking a default.
        /// </summary>
        private void ParseSourseRejection(string value)
        {
            if (value == "1")
                Cancelling = true;
            else if (value == "2")
                Cancelling = false;
            else
                throw new ArgumentException("Niepoprawna wartość źródła odrzucenia");
        }

        internal override void Process()
        {
            MessageProcessor.OnOrderCancelReject(this);
        }
    }
}

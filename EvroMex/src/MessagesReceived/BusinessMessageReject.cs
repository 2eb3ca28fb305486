/*
 * Holds a business-level rejection of an earlier request. ParseSpecificField fills in the rejected
 * message type, its request id, the numeric reason and the error text, and Process hands the
 * result to MessageProcessor.OnBusinessMessageReject.
 */
using System;

namespace EvroMex.MessagesReceived
{
    public class BusinessMessageReject : Answer
    {
        public string RefuseMessageType { get; private set; }

        public RequestId RefuseRequestId { get; private set; }

        public int RejectReason { get; private set; }

        public string RejectErrorMessage { get; private set; }

        /// <summary>
        /// Validate accepts only answers whose message type is "j".
        /// </summary>
        public BusinessMessageReject() : base("j")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 355:
                    RejectErrorMessage = value;
                    return true;

                case 372:
                    RefuseMessageType = value;
                    return true;

                case 379:
                    RefuseRequestId = new RequestId(value);
                    return true;

                case 380:
                    // Int32.Parse throws on non-numeric text; Answer.Parse catches the exception,
                    // logs it and reports failure.
                    RejectReason = Int32.Parse(value);
                    return true;
            }

            return false;
        }

        public override string ToString()
        {
            return string.Format("BusinessMessageReject dla: {0} o id: {1}. Treść błędu: {2}",
                GetSafeValue(RefuseMessageType), RefuseRequestId, GetSafeValue(RejectErrorMessage));
        }

        internal override void Process()
        {
            MessageProcessor.OnBusinessMessageReject(this);
        }
        public static class RejectReasonCode
        {
            public const int KidEtf = 12030;
        }
    }
}

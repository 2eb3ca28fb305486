/*
 * Session-level reject of type "3": it records the rejected sequence number, the error text, the
 * offending field code and the rejected message type. It formats these for logging and passes
 * itself to MessageProcessor.OnRejectMessage.
 */
using System;

namespace EvroMex.MessagesReceived
{
    public class MessageReject : Answer
    {
        public int RefusetSequenceNumber { get; private set; }

        public string Message { get; private set; }

        public int ErrorFieldCode { get; private set; }

        public string RefuseMessageType { get; private set; }

        public MessageReject() : base("3")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 45:
                    // Both numeric fields use Int32.Parse, so a malformed number makes
                    // Answer.Parse log the error and return false.
                    RefusetSequenceNumber = Int32.Parse(value);
                    return true;

                case 58:
                    Message = value;
                    return true;

                case 371:
                    ErrorFieldCode = Int32.Parse(value);
                    return true;

                case 372:
                    RefuseMessageType = value;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Numeric fields that were never parsed print as 0, and missing strings print as empty
        /// text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("MessageReject dla komunikatu o id: {0}. Treść błędu: {1}. Niepoprawne pole: {2}. Dodatkowe info: {3}",
                RefusetSequenceNumber, GetSafeValue(Message), ErrorFieldCode, GetSafeValue(RefuseMessageType));
        }

        internal override void Process()
        {
            MessageProcessor.OnRejectMessage(this);
        }
    }
}

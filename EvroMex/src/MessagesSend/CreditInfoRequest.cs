/*
 * Builds the U4 query for a client's available credit and delivers the reply or a failure through
 * CreditInfoHandler. The body holds only the request id and the account. The answer arrives in
 * OnCreditInfo as a CreditInfoResponse. Rejects, disconnects, connection errors and missing
 * responses reach the same event with a different property of CreditInfoEventArgs filled.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// Informacje o dostępnym kredycie. U4 – 3.9.
    /// </summary>
    public class CreditInfoRequest : Request
    {
        private RequestId UserRequestId;

        /// <summary>
        /// Wymagane : Numer Klienta w postaci string
        /// </summary>
        public String AccountNumber;

        public event EventHandler<CreditInfoEventArgs> CreditInfoHandler;

        protected override bool RequireRequestId
        {
            get { return true; }
        }

        public override RequestId RequestId
        {
            get { return UserRequestId; }
            protected set { UserRequestId = value; }
        }

        internal override bool NeedConfirmation
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true, unlike the credit and transfer orders, which report
        /// CanRemoveAfterDisconnection instead.
        /// </summary>
        internal override bool CanProcessAfterReconnect
        {
            get { return true; }
        }

        public CreditInfoRequest()
            : base("U4")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // Request id first, then the account; no other fields are sent.
            AddFixValue(923, UserRequestId);
            AddFixValue(Fix.Account, AccountNumber);
        }

        internal override void OnDisconnect()
        {
            OnDisconnect(CreditInfoHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(CreditInfoHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(CreditInfoHandler);
        }

        internal override void OnRejectMessage(MessagesReceived.MessageReject messageReject)
        {
            if (CreditInfoHandler != null)
                CreditInfoHandler(this, new CreditInfoEventArgs() { MessageReject = messageReject });
        }

        internal override void OnBusinessMessageReject(MessagesReceived.BusinessMessageReject businessMessageReject)
        {
            if (CreditInfoHandler != null)
                CreditInfoHandler(this, new CreditInfoEventArgs() { BusinessMessageReject = businessMessageReject });
        }

        /// <summary>
        /// Each CreditInfoResponse is forwarded as soon as it arrives, with no buffering.
        /// </summary>
        internal override void OnCreditInfo(MessagesReceived.CreditInfoResponse creditInfoResponse)
        {
            if (CreditInfoHandler != null)
                CreditInfoHandler(this, new CreditInfoEventArgs() { CreditInfoResponse = creditInfoResponse });
        }
    }
}

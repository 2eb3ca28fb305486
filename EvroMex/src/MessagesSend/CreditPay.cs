/*
 * Builds the U6 credit payout request; its body carries the same fields, in the same tag order, as
 * CreditAdmission, and only the message type differs. The request asks for a request id and a
 * confirmation, and is marked removable after a disconnection. Every outcome is raised on
 * CreditPayHandler as ConfirmationRequestEventArgs: the confirmation, rejects, disconnects,
 * connection errors and a missing response.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// Wypłata kredytu. U6 – 3.10.
    /// </summary>
    public class CreditPay : Request
    {
        /// <summary>
        /// Set through the protected RequestId setter and sent as tag 923.
        /// </summary>
        private RequestId UserRequestId;

        /// <summary>
        /// Wymagane : Numer Klienta w postaci string
        /// </summary>
        public String AccountNumber;

        /// <summary>
        /// Wymagane : Numer NORSAVAN propozycji kredytowej
        /// </summary>
        public String NorsavanCreditNumber;

        /// <summary>
        /// Wymagane : Limit kredytu
        /// </summary>
        public Double NorsavanCreditLimit;

        /// <summary>
        /// Wymagane : Zapas kredytowy
        /// </summary>
        public Double NorsavanCreditDepth;

        /// <summary>
        /// Wymagane : Maksymalne wykorzystanie kredytu
        /// </summary>
        public Double NorsavanMaxDraw;

        /// <summary>
        /// Wymagane : Wartość aktualnej akceptacji
        /// </summary>
        public Double NorsavanDrawAmount;

        /// <summary>
        /// Wymagane : Data aktualnej akceptacji
        /// </summary>
        public DateTime NorsavanDrawDate;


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
        /// True, so this payout is marked as removable once the connection drops.
        /// </summary>
        internal override bool CanRemoveAfterDisconnection
        {
            get { return true; }
        }

        /// <summary>
        /// Subscribe before sending; the raises below do nothing when the event has no handlers.
        /// </summary>
        public event EventHandler<ConfirmationRequestEventArgs> CreditPayHandler;

        public CreditPay()
            : base("U6")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // Tag order mirrors CreditAdmission: 923 request id, account, 10587 encoded credit
            // number, 10507, 10510, 10514 and 10537 amounts, then 10538 date via PrepareFixDate.
            AddFixValue(923, UserRequestId);
            AddFixValue(Fix.Account, AccountNumber);
            AddFixValueEncoded(10587, NorsavanCreditNumber);
            AddFixValue(10507, NorsavanCreditLimit);
            AddFixValue(10510, NorsavanCreditDepth);
            AddFixValue(10514, NorsavanMaxDraw);
            AddFixValue(10537, NorsavanDrawAmount);
            AddFixValue(10538, PrepareFixDate(NorsavanDrawDate));
        }

        internal override void OnDisconnect()
        {
            OnDisconnect(CreditPayHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(CreditPayHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(CreditPayHandler);
        }

        internal override void OnRejectMessage(MessagesReceived.MessageReject messageReject)
        {
            // Protocol-level reject: only MessageReject is filled in the args.
            if (CreditPayHandler != null)
                CreditPayHandler(this, new ConfirmationRequestEventArgs() { MessageReject = messageReject });
        }

        internal override void OnBusinessMessageReject(MessagesReceived.BusinessMessageReject businessMessageReject)
        {
            // Business-level reject: only BusinessMessageReject is filled.
            if (CreditPayHandler != null)
                CreditPayHandler(this, new ConfirmationRequestEventArgs() { BusinessMessageReject = businessMessageReject });
        }

        internal override void OnConfirmRequest(MessagesReceived.ConfirmRequest confirmRequest)
        {
            // The server's confirmation is passed on in ConfirmRequest.
            if (CreditPayHandler != null)
                CreditPayHandler(this, new ConfirmationRequestEventArgs() { ConfirmRequest = confirmRequest });
        }
    }
}

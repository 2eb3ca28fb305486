/*
 * Builds the U8 request that proposes credit-limit parameters for a client account and sends every
 * outcome to one event. The caller fills the public fields. RequireRequestId asks for an id, which
 * goes through the protected RequestId setter into UserRequestId and is written as tag 923.
 * Confirmations, message and business rejects, disconnects, connection errors and a missing
 * response all arrive through the internal overrides. Each override raises CreditAdmissionHandler;
 * the three overrides here fill one property of ConfirmationRequestEventArgs each, so subscribers
 * tell outcomes apart by which property is non-null.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// Propozycja przyjęcia parametrów limitu kredytowego . U8 – 3.11.
    /// </summary>
    public class CreditAdmission : Request
    {
		/// <summary>
		/// Backing store for RequestId; it is the first value written in the body.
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
        /// Returns true, as CreditPay and TransferSet do, whereas the read-only query requests
        /// override CanProcessAfterReconnect instead.
        /// </summary>
        internal override bool CanRemoveAfterDisconnection
        {
            get { return true; }
        }

        /// <summary>
        /// One event for all outcomes; every raise below checks it for null first, so with no
        /// subscriber the outcome goes nowhere.
        /// </summary>
        public event EventHandler<ConfirmationRequestEventArgs> CreditAdmissionHandler;

        public CreditAdmission()
            : base("U8")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // Body order: request id, account, encoded credit number, the four amounts, then the
            // draw date formatted by PrepareFixDate.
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
            // Passes this request's event to the base helper that handles the disconnect case.
            OnDisconnect(CreditAdmissionHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(CreditAdmissionHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(CreditAdmissionHandler);
        }

        internal override void OnRejectMessage(MessagesReceived.MessageReject messageReject)
        {
            // Wraps the reject in the args' MessageReject property; the other result properties
            // are left unset.
            if (CreditAdmissionHandler != null)
                CreditAdmissionHandler(this, new ConfirmationRequestEventArgs() { MessageReject = messageReject });
        }

        internal override void OnBusinessMessageReject(MessagesReceived.BusinessMessageReject businessMessageReject)
        {
            if (CreditAdmissionHandler != null)
                CreditAdmissionHandler(this, new ConfirmationRequestEventArgs() { BusinessMessageReject = businessMessageReject });
        }

        internal override void OnConfirmRequest(MessagesReceived.ConfirmRequest confirmRequest)
        {
            // Success path: the server's confirmation reaches the subscriber in ConfirmRequest.
            if (CreditAdmissionHandler != null)
                CreditAdmissionHandler(this, new ConfirmationRequestEventArgs() { ConfirmRequest = confirmRequest });
        }
    }
}

/*
 * Builds the U3 transfer request. It sends the account, amount, bank account and transfer date,
 * then the request id and, if valid, the currency. It asks for a request id and a confirmation,
 * and is marked removable after a disconnection. The server's ConfirmRequest and every failure
 * case are raised on TransferSetHandler as ConfirmationRequestEventArgs.
 */
using System;
using EvroMex.MessagesReceived;
using Welralin.CommonUi.DataObjects;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// Zgłoszenie wniosku o wypłatę / wpłatę środków. U3 – 3.8
    /// </summary>
    public class TransferSet : Request
    {
		/// <summary>
		/// Backing field for RequestId, written as tag 923 after the transfer fields.
		/// </summary>
		private RequestId UserRequestId;
        
        /// <summary>
        /// Wymagane : Numer Klienta w postaci string.
        /// </summary>
        public String AccountNumber;

        public Currency QuoteCurrency { get; set; }
        /// <summary>
        /// Wymagane : Kwota transakcji.
        /// </summary>
        public Double NorsavanTransferAmount;
        
        /// <summary>
        /// Wymagane : String
        /// </summary>
        public String NorsavanTransferBankAccount;
        
        /// <summary>
        /// Wymagane : Data wykonania przelewu
        /// </summary>
        public DateTime NorsavanTransferDate;

        public event EventHandler<ConfirmationRequestEventArgs> TransferSetHandler;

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
        /// True, as for CreditPay and CreditAdmission, the other requests that expect a
        /// ConfirmRequest.
        /// </summary>
        internal override bool CanRemoveAfterDisconnection
        {
            get { return true; }
        }

        public TransferSet()
            : base("U3")
        {
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(Fix.Account, AccountNumber);
            AddFixValue(10534, NorsavanTransferAmount);
            AddFixValue(10523, NorsavanTransferBankAccount);
            // The transfer date is formatted by PrepareFixDate, as the credit requests do for
            // their dates.
            AddFixValue(10529, PrepareFixDate(NorsavanTransferDate));
			AddFixValue(923, UserRequestId);

            // The currency is sent only when it is non-null and IsValid; an invalid one is left
            // out without any error.
            if (QuoteCurrency != null && QuoteCurrency.IsValid)
                AddFixValue(Fix.Currency, QuoteCurrency.ValueDesc);
        }

        internal override void OnDisconnect()
        {
            OnDisconnect(TransferSetHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(TransferSetHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(TransferSetHandler);
        }

        internal override void OnRejectMessage(MessagesReceived.MessageReject messageReject)
        {
            // Only MessageReject is set in the args.
            if (TransferSetHandler != null)
                TransferSetHandler(this, new ConfirmationRequestEventArgs() { MessageReject = messageReject });
        }

        internal override void OnBusinessMessageReject(MessagesReceived.BusinessMessageReject businessMessageReject)
        {
            // Only BusinessMessageReject is set in the args.
            if (TransferSetHandler != null)
                TransferSetHandler(this, new ConfirmationRequestEventArgs() { BusinessMessageReject = businessMessageReject });
        }

        internal override void OnConfirmRequest(ConfirmRequest confirmRequest)
        {
            // The confirmation reaches subscribers in ConfirmRequest.
            if (TransferSetHandler != null)
                TransferSetHandler(this, new ConfirmationRequestEventArgs() { ConfirmRequest = confirmRequest });
        }
    }
}

/*
 * Builds the U1 transfer-data query for an account in a chosen currency and delivers the
 * TransferDataResponse or any failure on TransferHandler. Here the account comes before the
 * request id in the body. The currency is always written through Currency.GetSafeValueDesc, so an
 * unset QuoteCurrency is handed to that helper rather than skipped.
 */
using System;
using EvroMex.MessagesReceived;
using Welralin.CommonUi.DataObjects;

namespace EvroMex.MessagesSend
{
    public class TransferDataRequest : Request
    {
        private RequestId UserRequestId;
		
        public String AccountNumber { get; set; }

        public Currency QuoteCurrency { get; set; }

        public event EventHandler<TransferDataEventArgs> TransferHandler;

        protected override bool RequireRequestId
        {
            get { return true; }
        }

        internal override bool NeedConfirmation
        {
            get { return true; }
        }

        public override RequestId RequestId
        {
            get { return UserRequestId; }
            protected set { UserRequestId = value; }
        }

        /// <summary>
        /// Returns true, like the other read-only queries.
        /// </summary>
        internal override bool CanProcessAfterReconnect
        {
            get { return true; }
        }

        public TransferDataRequest()
			: base("U1")
		{
		}

        protected override void CreateFixMessageBody()
        {
            AddFixValue(Fix.Account, AccountNumber);
			AddFixValue(923, UserRequestId);
            AddFixValue(Fix.Currency, Currency.GetSafeValueDesc(QuoteCurrency));
        }

        internal override void OnDisconnect()
        {
            OnDisconnect(TransferHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(TransferHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(TransferHandler);
        }

        internal override void OnRejectMessage(MessagesReceived.MessageReject messageReject)
        {
            if (TransferHandler != null)
                TransferHandler(this, new TransferDataEventArgs() { MessageReject = messageReject });
        }

        internal override void OnBusinessMessageReject(MessagesReceived.BusinessMessageReject businessMessageReject)
        {
            if (TransferHandler != null)
                TransferHandler(this, new TransferDataEventArgs() { BusinessMessageReject = businessMessageReject });
        }

        /// <summary>
        /// Each response is forwarded as it arrives; nothing is buffered.
        /// </summary>
        internal override void OnTransferDataResponse(TransferDataResponse transferDataResponse)
        {
            if(TransferHandler!=null)
                TransferHandler(this,new TransferDataEventArgs(){TransferDataResponse = transferDataResponse});
        }
    }
}

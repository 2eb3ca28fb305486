/*
 * Builds the confirmed "U31" query, whose body holds only UserRequestId in tag 923 and the cached
 * AppType text in tag 10706. As in NorsavanApp, the AppType setter computes that text, so the type
 * must be set before the body is built. UserRequestId also serves as the base RequestId. The
 * answer is forwarded with this request as the sender.
 */
using System;
using ElteVex.Utils;
using EvroMex.MessagesReceived;
using ElteVex.EnumTools;
using EvroMex.Enums;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// Message type "U31" queries the app state of a given type. Any answer arrives through
    /// NorsavanAppAnswerHandler, while errors and confirmations arrive through ConfirmHandler.
    /// </summary>
    public class NorsavanAppRequest : Request
    {
        protected override bool RequireRequestId
        {
            get { return true; }
        }

        public override RequestId RequestId
        {
            get { return UserRequestId; }
            protected set { UserRequestId = value; }
        }

        public RequestId UserRequestId { get; set; }

        internal override bool NeedConfirmation
        {
            get
            {
                return true;
            }
        }

        private string _appTypeMessage;
        private NorsavanAppRequestType _appType;
        public NorsavanAppRequestType AppType
        {
            get { return _appType; }
            set
            {
                _appTypeMessage = value.ToMessage();
                _appType = value;
            }
        }
        public event EventHandler<ConfirmationRequestEventArgs> ConfirmHandler;
        public event EventHandler<NorsavanAppAnswer> NorsavanAppAnswerHandler;

        internal override bool CanRemoveAfterDisconnection => true;

        public NorsavanAppRequest() : base("U31")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // UserRequestId must be non-null here, since ToString is called on it directly.
            AddFixValue(923, UserRequestId.ToString());
            AddFixValue(10706, _appTypeMessage);
        }

        internal override void OnDisconnect()
        {
            // Disconnects, connection errors and missing responses are each handed to the base
            // helper of the same name together with ConfirmHandler, so one subscription covers
            // every failure.
            OnDisconnect(ConfirmHandler);
        }
        internal override void OnConnectionError()
        {
            OnConnectionError(ConfirmHandler);
        }
        protected override void OnLackResponse()
        {
            OnLackResponse(ConfirmHandler);
        }
        internal override void OnRejectMessage(MessageReject messageReject)
        {
            ConfirmHandler?.Invoke(this, new ConfirmationRequestEventArgs { MessageReject = messageReject });
        }
        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            ConfirmHandler?.Invoke(this, new ConfirmationRequestEventArgs { BusinessMessageReject = businessMessageReject });
        }
        internal override void OnConfirmRequest(ConfirmRequest confirmRequest)
        {
            ConfirmHandler?.Invoke(this, new ConfirmationRequestEventArgs { ConfirmRequest = confirmRequest });
        }

        /// <summary>
        /// The answer can be passed to NorsavanAppFactory.Create to build the matching U30 reply.
        /// </summary>
        internal override void OnNorsavanAppAnswer(NorsavanAppAnswer norsavanApp)
        {
            // The sender is this request, so a subscriber can match the answer to the
            // UserRequestId it sent.
            NorsavanAppAnswerHandler?.Invoke(this, norsavanApp);
        }
    }
}

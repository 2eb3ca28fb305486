/*
 * Builds a confirmed "U30" message that sends an app of a given type with a name, content, an
 * optional account and a list of name/value fields. UserRequestId backs the base RequestId and is
 * written as tag 923. The AppType setter caches the wire text that goes to tag 10706. Disconnects,
 * connection errors, missing responses, rejects and confirmations all reach callers through the
 * one ConfirmHandler event, with the matching property of ConfirmationRequestEventArgs filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElteVex.Utils;
using EvroMex.MessagesReceived;
using EvroMex.Enums;

namespace EvroMex.MessagesSend
{
    public class NorsavanApp : Request
    {
        protected override bool RequireRequestId
        {
            get
            {
                return true;
            }
        }
        internal override bool NeedConfirmation
        {
            get
            {
                return true;
            }
        }

        internal override bool CanRemoveAfterDisconnection
        {
            get
            {
                return true;
            }
        }

        public string AccountNumber { get; set; }
        public RequestId UserRequestId { get; set; }

        private string _appTypeMessage;
        private NorsavanAppRequestType _appType;
        public NorsavanAppRequestType AppType
        {
            get { return _appType; }
            set
            {
                // The wire text is computed only here, so AppType must be assigned before the body
                // is built; otherwise the cached text is still null when tag 10706 is written.
                _appTypeMessage = value.ToMessage();
                _appType = value;
            }
        }
        public string AppName { get; set; }
        public string Content { get; set; }

        public List<NorsavanAppField> Fields { get; set; } = new List<NorsavanAppField>();
        /// <summary>
        /// Valid only when AppName and Content are both non-empty and, if Fields has entries, every
        /// field is valid. An empty Fields list passes.
        /// </summary>
        public bool IsValid
        {
            get
            {
                bool result = !String.IsNullOrEmpty(AppName) && !String.IsNullOrEmpty(Content);
                if (Fields.Count > 0 && result)
                    result = !Fields.Any(x => !x.IsValid);
                return result;
            }
        }

        public event EventHandler<ConfirmationRequestEventArgs> ConfirmHandler;

        public NorsavanApp() : base("U30")
        {
        }

        public override RequestId RequestId
        {
            get
            {
                return UserRequestId;
            }
            protected set
            {
                UserRequestId = value;
            }
        }

        protected override void CreateFixMessageBody()
        {
            // UserRequestId must be set by now, since ToString is called on it directly.
            AddFixValue(923, UserRequestId.ToString());
            AddFixValue(10706, _appTypeMessage);
            AddFixValueEncoded(10708, AppName);
            AddFixValueEncoded(10710, Content);
            if (!String.IsNullOrEmpty(AccountNumber))
                AddFixValue(1, AccountNumber);
            // The field count goes in tag 10711 ahead of the pairs. Each pair follows in list
            // order, with the name in 10712 and the encoded value in 10714. With no fields, none
            // of these three tags appear.
            if (Fields.Count > 0)
            {
                AddFixValue(10711, Fields.Count);
                foreach (var x in Fields)
                {
                    AddFixValue(10712, x.AppFldName);
                    AddFixValueEncoded(10714, x.AppFldValue);
                }
            }
        }

        internal override void OnDisconnect()
        {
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
    }
}

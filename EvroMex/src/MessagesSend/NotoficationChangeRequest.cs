/*
 * Sends a U20 request that writes the request id and the number of entries in NotoficationStatuses
 * as tag 10613. Each NotificationStatus then appends its own fields to this same request, in list
 * order. No confirmation is awaited, and disconnect, connection error and missing response are all
 * ignored.
 */
using System.Collections.Generic;

namespace EvroMex.MessagesSend
{
    public class NotoficationChangeRequest : Request
    {
        private RequestId UserRequestId;
        protected override bool RequireRequestId { get { return true; } }

        public List<NotificationStatus> NotoficationStatuses;

        /// <summary>
        ///  Unikalny identyfikator zlecenia
        /// </summary>
        public override RequestId RequestId { get { return UserRequestId; } protected set { UserRequestId = value; } }

        internal override bool NeedConfirmation { get { return false; } }

        public NotoficationChangeRequest()
            : base("U20")
        {
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, UserRequestId.ToString());
            // NotoficationStatuses must be assigned before sending because its Count is read here;
            // an empty list sends a count of 0 and no entries.
            AddFixValue(10613, NotoficationStatuses.Count);

            foreach (var status in NotoficationStatuses)
            {
                status.CreateFixMessageBody(this);
            }

        }

        internal override void OnDisconnect()
        {
        }

        internal override void OnConnectionError()
        {
        }

        protected override void OnLackResponse()
        {
        }
    }
}

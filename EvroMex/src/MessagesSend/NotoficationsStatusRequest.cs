/*
 * Asks for the current notification statuses with a U19 message whose body is only the request id,
 * and passes the list from the NotoficationsStatusResponse to NotificationStatusHandler. Rejects
 * are only written to the log, with the request's ToString and the reason. Subscribers get no
 * event for rejects, nor for disconnect, connection error or a missing response.
 */
using System;
using EvroMex.MessagesReceived;
using ElteVex.Debugging;

namespace EvroMex.MessagesSend
{
    public class NotoficationsStatusRequest : Request
    {
        private RequestId UserRequestId;
        protected override bool RequireRequestId { get { return true; } }

        /// <summary>
        ///  Unikalny identyfikator zlecenia
        /// </summary>
        public override RequestId RequestId { get { return UserRequestId; } protected set { UserRequestId = value; } }

        internal override bool NeedConfirmation { get { return true; } }

        internal override bool CanProcessAfterReconnect { get { return true; } }

        public event EventHandler<NotoficationsStatusesEventArgs> NotificationStatusHandler;

        public NotoficationsStatusRequest()
            : base("U19")
        {
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, UserRequestId.ToString());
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

        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            // Both reject handlers log under the "AppError" category only, so a rejected status
            // query raises no event for subscribers.
            Logger.WriteLine(string.Format("Odrzucono komunikat: {0} z powodu {1}", ToString(), businessMessageReject.RejectErrorMessage), "AppError");
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            Logger.WriteLine(string.Format("Odrzucono komunikat: {0} z powodu {1}", ToString(), messageReject.Message), "AppError");
        }

        internal override void OnNotoficationsStatus(NotoficationsStatusResponse notificationStatusAnswer)
        {
            NotificationStatusHandler?.Invoke(this,
                new NotoficationsStatusesEventArgs(notificationStatusAnswer.NotoficationStatuses));
        }
    }

}

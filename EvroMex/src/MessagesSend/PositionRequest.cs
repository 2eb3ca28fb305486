/*
 * Builds a FIX message of type AN that asks about the positions of one account. RequestKind
 * chooses a one-off state, state with updates, or stop. The request needs no confirmation, so no
 * response timer is started, and a reject is passed on through StatePositionReportHandler only for
 * a State request.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    public class PositionRequest : Request
    {
        #region fields

        /// <summary>
        /// FullPositionUpdate shares value 1 with StateAndUpdate, so the two are indistinguishable
        /// once sent.
        /// </summary>
        public enum SubscriptionRequestKind
        {
            State = 0,		// 0
            StateAndUpdate = 1,  // 1
            Stop = 2,		// 2
            FullPositionUpdate = StateAndUpdate,
        }

        private RequestId PositionReqiestId;

        #endregion

        #region properties

        public string AccountNumber;
        public SubscriptionRequestKind RequestKind;

        #endregion

        #region events
        public event EventHandler<StatePositionReportEventArgs> StatePositionReportHandler;

        #endregion

        #region protected methods

        protected override bool RequireRequestId
        {
            get
            {
                return true;
            }
        }

        public override RequestId RequestId
        {
            get { return PositionReqiestId; }
            protected set { PositionReqiestId=value; }
        }

        internal override bool NeedConfirmation
        {
            get { return false; }
        }

        #endregion

        #region public methods

        public PositionRequest() : base("AN")
        {
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(710, PositionReqiestId.ToString());
            AddFixValue(1, AccountNumber);
            AddFixValue(724, "0");

            // Sends the enum's numeric value, e.g. Stop gives 263=2.
            this.AddFixValue(263, Convert.ToInt32(RequestKind));

            AddFixValue(453, "0");
            // Tag 715 uses the local date while tag 60 uses UTC, so near midnight they can differ,
            // e.g. 00:30 in Warsaw in winter is still 23:30 of the previous UTC day.
            AddFixValue(715, GetFixDateToday());
            AddFixValue(60, PrepareFixUtcDateTimeNow());
        }

        #endregion

        #region internal methods

        internal override void OnDisconnect()
        {
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            // Rejects of StateAndUpdate or Stop requests raise nothing.
            if (RequestKind == SubscriptionRequestKind.State)
            {
                if (StatePositionReportHandler != null)
                {
                    StatePositionReportHandler(this, new StatePositionReportEventArgs { MessageReject = messageReject });
                }
            }
        }

        #endregion
    }
}

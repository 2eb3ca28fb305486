/*
 * Builds the message of type "0". It needs no request id and no confirmation, and it does nothing
 * on disconnect. Its body holds at most one tag, 112, which carries TestRequestId.
 */
using System;
using ElteVex.Utils;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    class HeartBeat : Request
    {
        protected override bool RequireRequestId
        {
            get
            {
                return false;
            }
        }

        public override RequestId RequestId
        {
            get
            {
                return null;
            }
            protected set
            {
            }
        }

        internal override bool NeedConfirmation
        {
            get
            {
                return false;
            }
        }

        public string TestRequestId;

        public HeartBeat() : base("0")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // A null, empty or whitespace-only TestRequestId leaves the body empty.
            if (!String.IsNullOrWhiteSpace(TestRequestId))
            {
                AddFixValue(112, TestRequestId);
            }
        }

        internal override void OnDisconnect()
        {
        }
    }
}

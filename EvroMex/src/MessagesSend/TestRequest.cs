/*
 * Builds a FIX message of type 1 whose only body field, tag 112, carries the message's own
 * sequence number. It has no RequestId and needs no confirmation, so no timer is armed and it
 * never matches a reply by id.
 */
using System;

namespace EvroMex.MessagesSend
{
    class TestRequest : Request
    {
        #region protected properties

        protected override bool RequireRequestId
        {
            get
            {
                return false;
            }
        }

        public override RequestId RequestId
        {
            get { return null; }
            // The setter discards its value, and because RequireRequestId is false, ToByteArray
            // never calls it.
            protected set { }
        }

        internal override bool NeedConfirmation
        {
            get { return false; }
        }
        #endregion

        #region public methods

        public TestRequest() : base("1")
        {
        }

        protected override void CreateFixMessageBody()
        {
            if (_messageSequenceNumber < 0)
            {
                throw new InvalidOperationException("MessagesgSequenceNumber ma niepoprawną wartość");
            }

            this.AddFixValue(112, _messageSequenceNumber);
        }

        #endregion

        #region internal methods

        internal override void OnDisconnect()
        {

        }

        #endregion
    }
}

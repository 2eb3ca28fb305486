/*
 * Builds the FIX Logout message (MsgType 5), which has no request id and awaits no confirmation;
 * its body is empty unless KeepLogon is set, in which case tag 1409 is written with "0".
 */
namespace EvroMex.MessagesSend
{
    internal class LogoutRequest : Request
    {
        public bool KeepLogon;

        protected override bool RequireRequestId { get { return false; } }

        public override RequestId RequestId { get { return null; } protected set {} }
        
        internal override bool NeedConfirmation { get { return false; } }

        public LogoutRequest()
            : base("5")
        {
        }

        protected override void CreateFixMessageBody()
        {
            if (KeepLogon)
                AddFixValue(1409, "0");
        }

        internal override void OnDisconnect()
        {
        }

    }
}

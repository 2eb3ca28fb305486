/*
 * Logout answer of type "5": it keeps the reason text and the numeric session status and passes
 * itself to MessageProcessor.OnLogOut. A non-numeric status makes Int32.Parse throw, which
 * Answer.Parse logs as a failure.
 */
using System;

namespace EvroMex.MessagesReceived
{
    class Logout : Answer
    {
        public int SessionStatus { get; private set; }

        public string LogoutReason { get; private set; }

        public Logout() : base("5")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 355:
                    LogoutReason = value;
                    return true;

                case 1409:
                    SessionStatus = Int32.Parse(value);
                    return true;

            }
            return false;
        }

        internal override void Process()
        {
            MessageProcessor.OnLogOut(this);
        }
    }
}

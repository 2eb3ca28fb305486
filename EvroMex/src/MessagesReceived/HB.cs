/*
 * Heartbeat answer of type "0": it keeps the optional test request id from field 112 and passes
 * itself to MessageProcessor.OnHB.
 */
namespace EvroMex.MessagesReceived
{
    class HB : Answer
    {
        public string TestRequestId { get; private set; }

        public HB()
            : base("0")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 112:
                    TestRequestId = value;
                    return true;
            }
            return false;
        }

        internal override void Process()
        {
            MessageProcessor.OnHB(this);
        }
    }
}

/*
 * Test request of type "1": it stores the id from field 112 and passes itself to
 * MessageProcessor.OnTestRequest.
 */
namespace EvroMex.MessagesReceived
{
    class TestRequest : Answer
    {
        internal string TestReqId { get; private set; }

        public TestRequest() : base("1")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 112:
                    TestReqId = value;
                    return true;
            }
            return false;
        }

        internal override void Process()
        {
            MessageProcessor.OnTestRequest(this);
        }
    }
}

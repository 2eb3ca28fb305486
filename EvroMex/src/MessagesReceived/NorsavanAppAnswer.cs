/*
 * Answer of type "U30" to an app request. It captures the user request id, the request type
 * converted by NorsavanAppRequestTypeExtension.FromMessage, the app name and the content. It then
 * calls MessageProcessor.OnNorsavanAppAnswer only when a processor is set.
 */
using EvroMex.Enums;
using static EvroMex.TallelioDataParser;

namespace EvroMex.MessagesReceived
{
    public class NorsavanAppAnswer : Answer
    {
        public RequestId UserRequestId { get;  set; }

        public NorsavanAppRequestType AppType { get; private set; }

        public string AppName { get; private set; }

        public string Content { get; private set; }

        public NorsavanAppAnswer() : base("U30")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {

                case 923:
                    UserRequestId = new RequestId(value);
                    return true;

                case 10706:
                    AppType = NorsavanAppRequestTypeExtension.FromMessage(value);
                    return true;

                case 10708:
                    AppName = value;
                    return true;

                // Content is stored, and then this case, like 10707 and 10709, ends with the false
                // result; Answer.Parse ignores that value.
                case 10710:
                    Content = value;
                    break;

                case 10707:
                    break;

                case 10709:
                    break;
            }
            return false;
        }

        internal override void Process()
        {
            MessageProcessor?.OnNorsavanAppAnswer(this);
        }
    }
}

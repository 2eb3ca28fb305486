/*
 * Base for News (B) requests that, unlike NewsRequest, send their own request id. The body always
 * has two empty text lines, the type and state set by the subclass, the id as tag 923, and the
 * account when it is non-blank. NewsId and the e-mail and message fields are not written here.
 */
namespace EvroMex.MessagesSend
{
    public abstract class NewsRequestEx : NewsRequest
    {
        private RequestId _userRequestId;
        protected override bool RequireRequestId { get { return true; } }

        public override RequestId RequestId { get { return _userRequestId; } protected set { _userRequestId = value; } }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(148, FixDefines.FixEmptyValue);
            AddFixValue(33, 2);

            AddFixValue(58, FixDefines.FixEmptyValue);
            AddFixValue(58, FixDefines.FixEmptyValue);
            AddFixValue(10501, NewsType.ValueToString());
            AddFixValue(10503, NewsState.ValueToString());
            AddFixValue(923, _userRequestId.ToString());
            if (!string.IsNullOrWhiteSpace(Account))
                AddFixValue(1, Account);
        }
    }
}

/*
 * Builds News (B) messages for the two cases made by the static factories: an Outlook request with
 * only type and state, and a HelpDesk message carrying the sender's e-mail and text.
 * CreateFixMessageBody picks the body layout from the NewsType and NewsState pair, then appends
 * NewsId and Account when they are present. These requests have no request id, need no
 * confirmation and do nothing on disconnect.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    public class NewsRequest : Request
    {
        private string _eMail;
        private string _userMessage;
        internal string Account;

        internal NewsType NewsType;
        internal NewsState NewsState;
        internal int? NewsId;

        protected override bool RequireRequestId { get { return false; } }

        public override RequestId RequestId { get { return null; } protected set {} }

        internal override bool NeedConfirmation { get { return false; } }

        internal NewsRequest() : base("B")
        {
            
        }

        public static NewsRequest GenerateOutlookRequestMessage()
        {
            var res = new NewsRequest { NewsType = NewsType.NewsTypeValue.Outlook, NewsState = NewsState.NewsStateValue.Request };
            return res;
        }

        public static NewsRequest GenerateNewHelpDeskMessage(string email, string userMessage, string account)
        {
            // E-mail and message must both be non-blank, while account may be null or blank, in
            // which case tag 1 is left out of the body.
            if (string.IsNullOrWhiteSpace(email))
                throw new ArgumentNullException("Niepoprawny argument: email");

            if (string.IsNullOrWhiteSpace(userMessage))
                throw new ArgumentNullException("Niepoprawny argument: userMessage");

            var res = new NewsRequest
            {
                NewsType = NewsType.NewsTypeValue.HelpDesk,
                NewsState = NewsState.NewsStateValue.New,
                _eMail = email,
                _userMessage = userMessage,
                Account = account
            };
            return res;
        }


        protected override void CreateFixMessageBody()
        {
            AddFixValue(148, FixDefines.FixEmptyValue);
            AddFixValue(33, 2);

            // Outlook or Welcome combined with Confirm or Request sends two empty text lines. Any
            // other pair, including the HelpDesk/New pair from GenerateNewHelpDeskMessage, follows
            // each empty tag 58 with encoded text (355): first the e-mail, then the user message.
            // Either way, tag 33's count of 2 still matches.
            if ((NewsType.Value == NewsType.NewsTypeValue.Outlook ||
                 NewsType.Value == NewsType.NewsTypeValue.Welcome) &&
                (NewsState.Value == NewsState.NewsStateValue.Confirm ||
                 NewsState.Value == NewsState.NewsStateValue.Request))
            {
                AddFixValue(58, FixDefines.FixEmptyValue);
                AddFixValue(58, FixDefines.FixEmptyValue);
            }
            else
            {
                AddFixValue(58, FixDefines.FixEmptyValue);
                AddFixValueEncoded(355, _eMail);
                AddFixValue(58, FixDefines.FixEmptyValue);
                AddFixValueEncoded(355, _userMessage);
            }


            AddFixValue(10501, NewsType.ValueToString());
            AddFixValue(10503, NewsState.ValueToString());
            if (NewsId.HasValue)
                AddFixValue(10502, NewsId.Value);
            if (!string.IsNullOrWhiteSpace(Account))
                AddFixValue(1, Account);
        }

        internal override void OnDisconnect()
        {
        }
    }
}

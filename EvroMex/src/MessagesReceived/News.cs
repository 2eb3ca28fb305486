/*
 * Turns one received news message into a News object. ParseSpecificField is given one numeric
 * field code and its string value at a time. It stores each known code in a property and appends
 * repeated text fields to Messages. Once parsing is done, NeedConfirmation tells whether the
 * message must be acknowledged, and the two Generate...Confirmation methods build the reply and
 * mark this instance as confirmed. IsOutlookForAccount filters outlook messages per account, and
 * Process hands the finished message to MessageProcessor.OnNews.
 */
using Welralin.CommonUi.DataObjects;
using System;
using System.Collections.Generic;

namespace EvroMex.MessagesReceived
{
    public class News : Answer
    {
        public string Title { get; private set; }
        public List<string> Messages => _messages;
        public NewsType NewsType { get; private set; }
        public int NewsId { get; private set; }
        public NewsState NewsState { get; private set; }
        public NewsPriority NewsPriority { get; private set; }
        public DateTime? Time { get; private set; }
        public string AccountNumer { get; private set; }

        internal int? TotalNumberReports { get; private set; } 
        internal bool? LastRptRequested { get; private set; } 
        internal bool ReceiveAllPages { get; private set; } 
        internal RequestId UserRequestId { get; private set; }

        public NotificationCategory NotificationCategory { get; private set; }
        public OutlookType OutlookType { get; private set; }
        
        /// <summary>
        /// No case in ParseSpecificField assigns these three-letter properties directly.
        /// </summary>
        public string  TSC { get; private set; }
        public string  TSD { get; private set; }
        public string  TDN { get; private set; }
        public string  TQT { get; private set; }
        public string  TQU { get; private set; }
        public string  TCR { get; private set; }
        public string  AAN { get; private set; }
        public string  AVL { get; private set; }
        public string  ACR { get; private set; }
        public string  PTP { get; private set; }
        public string  PNO { get; private set; }
        public string  PST { get; private set; }
        public string  TLT { get; private set; }


        /// <summary>
        /// Holds the name taken from code 10622 until a matching 10624 value arrives. Every later
        /// 10624 reuses it until another 10622 replaces it.
        /// </summary>
        string _typeExtraValue;
        List<string> _messages = new List<string>();

        /// <summary>
        /// Null-safe: a message with no 10501 field is not a welcome message.
        /// </summary>
        public bool IsWelcomeMessage
        {
            get
            {
                return NewsType != null && NewsType.Value == NewsType.NewsTypeValue.Welcome;
            }
        }

        public News()
            : base("B")
        {
        }

        /// <summary>
        /// Returns true when the code was consumed here and false otherwise. A code with no case
        /// leaves the object unchanged.
        /// </summary>
        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 1:
                    AccountNumer = value;
                    break;

                case 42:
                    Time = FixValueParser.ParseUtcDateTime(value);
                    break;

                case 61:
                    NewsPriority = NewsPriority.FromString(value);
                    break;

                // Each 355 field adds a line, so several of them in one message are kept in
                // arrival order.
                case 355:
                    _messages.Add(value);
                    break;

                case 359:
                    Title = value;
                    break;

                // int.Parse throws on a non-numeric value instead of leaving the count null.
                case 911:
                    TotalNumberReports = int.Parse(value);
                    break;

                case 912:
                    LastRptRequested = FixValueParser.ParseBool(value);
                    break;

                case 923:
                    UserRequestId = new RequestId(value);
                    break;

                case 10501:
                    NewsType = NewsType.FromString(value);
                    break;

                case 10702:
                    OutlookType = OutlookType.FromString(value);
                    break;

                case 10502:
                    NewsId = int.Parse(value);
                    break;

                case 10503:
                    NewsState = NewsState.FromString(value);
                    break;

                case 10572:
                    ReceiveAllPages = FixValueParser.ParseBool(value);
                    break;

                case 10612:
                    NotificationCategory = NotificationCategory.FromString(value);
                    break;

                case 10622:
                    _typeExtraValue = value;
                    break;

                // Relies on 10622 having come first. The remembered name and this value are passed
                // together to SetPropertyAsString.
                case 10624:
                    SetPropertyAsString(_typeExtraValue, value);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only two cases need confirming: a new welcome message, or a new outlook message with
        /// Flash priority. A missing type or state, or an outlook with no priority, gives false.
        /// </summary>
        public bool NeedConfirmation()
        {
            if (NewsType != null && NewsState != null)
            {
                if (NewsType.Value == NewsType.NewsTypeValue.Welcome && NewsState.Value == NewsState.NewsStateValue.New)
                    return true;

                if (NewsType.Value == NewsType.NewsTypeValue.Outlook && NewsState.Value == NewsState.NewsStateValue.New
                    && NewsPriority != null && NewsPriority.Value == NewsPriority.NewsPriorityValue.Flash)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For a welcome message, marks this instance as confirmed and returns a request carrying
        /// the same type and id with state Confirm. Any other type returns null. NewsType must be
        /// set, because it is read without a null check.
        /// </summary>
        public MessagesSend.NewsRequest GenereteWelcomeMessageConfirmation()
        {
            if (NewsType.Value == NewsType.NewsTypeValue.Welcome)
            {
                NewsState = NewsState.NewsStateValue.Confirm;

                return new MessagesSend.NewsRequest
                {
                    NewsType = NewsType,
                    NewsState = NewsState.NewsStateValue.Confirm,
                    NewsId = NewsId
                };
            }

            return null;
        }

        /// <summary>
        /// Outlook counterpart of the welcome confirmation: it builds the same request shape and
        /// returns null for any other type.
        /// </summary>
        public MessagesSend.NewsRequest GenerateOutlookMessageConfirmation()
        {
            if (NewsType.Value == NewsType.NewsTypeValue.Outlook)
            {
                NewsState = NewsState.NewsStateValue.Confirm;

                return new MessagesSend.NewsRequest
                {
                    NewsType = NewsType,
                    NewsState = NewsState.NewsStateValue.Confirm,
                    NewsId = NewsId
                };
            }

            return null;
        }

        /// <summary>
        /// True only for an outlook that is not of the Notification kind and whose account equals
        /// the given one exactly. A missing OutlookType still passes, while a blank account on
        /// either side gives false. Example: "12" against "12" matches, but "12" against "012" does
        /// not.
        /// </summary>
        internal bool IsOutlookForAccount(string accountNumber)
        {
            if (NewsType.Value != NewsType.NewsTypeValue.Outlook)
                return false;

            if (OutlookType != null && OutlookType.Value == OutlookType.OutlookTypeValue.Notification)
                return false;

            if (string.IsNullOrWhiteSpace(accountNumber) || string.IsNullOrWhiteSpace(AccountNumer))
                return false;

            return accountNumber == AccountNumer;
        }

        internal override void Process()
        {
            MessageProcessor.OnNews(this);
        }

        /// <summary>
        /// Any parsed 10612 category makes the message a notification.
        /// </summary>
        internal bool IsNotoficationMsg()
        {
            return NotificationCategory != null;
        }
    }
}

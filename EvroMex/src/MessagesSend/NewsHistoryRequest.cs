/*
 * Requests one page of Welcome news history in a News message (B) and collects the News replies
 * until one is flagged LastRptRequested, then hands the whole list to NewsHistoryHandler in one
 * event. _canRemoveAfterProcess is the shared end flag. It is set by the final reply, a
 * disconnect, a connection error, a missing response or either kind of reject. Once it is set,
 * later News replies are ignored and the request reports that it can be removed. Callers set only
 * NorsavanPageNumber; type, state and page size are fixed in the fields.
 */
using System;
using System.Collections.Generic;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    public class NewsHistoryRequest : Request
    {
        private RequestId _userRequestId;
        private NewsType _newsType = NewsType.NewsTypeValue.Welcome;
        private NewsState _newsState = NewsState.NewsStateValue.Request;
        /// <summary>
        /// Fixed page size of 5; CreateFixMessageBody writes tag 10533 only for a positive size, so
        /// a value of 0 would drop the tag.
        /// </summary>
        private readonly int _norsavanPageRowNumber = 5;

        private List<MessagesReceived.News> _newsHistory = new List<MessagesReceived.News>();
        private bool _canRemoveAfterProcess;

        public int NorsavanPageNumber;

        protected override bool RequireRequestId { get { return true; } }

        public override RequestId RequestId { get { return _userRequestId; } protected set { _userRequestId = value; } }

        internal override bool NeedConfirmation { get { return true; } }

        internal override bool CanRemoveAfterProcess { get { return _canRemoveAfterProcess; } }

        internal override bool CanProcessAfterReconnect { get { return false; } }

        public event EventHandler<NewsHistoryEventArgs> NewsHistoryHandler;

        public NewsHistoryRequest() : base("B")
        {
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, _userRequestId);
            AddFixValue(148, FixDefines.FixEmptyValue);
            // Tag 33 announces two text lines, which matches the two empty tag 58 entries written
            // next.
            AddFixValue(33, 2);

            AddFixValue(58, FixDefines.FixEmptyValue);
            AddFixValue(58, FixDefines.FixEmptyValue);
            AddFixValue(10501, _newsType.ValueToString());
            AddFixValue(10503, _newsState.ValueToString());
            AddFixValue(10541, NorsavanPageNumber);
            if (_norsavanPageRowNumber > 0)
                AddFixValue(10533, _norsavanPageRowNumber);
        }

        internal override void OnDisconnect()
        {
            // Clearing first drops any pages received so far before the handler is told about the
            // disconnect.
            _newsHistory.Clear();
            OnDisconnect(NewsHistoryHandler);
            _canRemoveAfterProcess = true;
        }

        internal override void OnConnectionError()
        {
            _newsHistory.Clear();
            OnConnectionError(NewsHistoryHandler);
            _canRemoveAfterProcess = true;
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(NewsHistoryHandler);
            _canRemoveAfterProcess = true;
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            NewsHistoryHandler?.Invoke(this, new NewsHistoryEventArgs { MessageReject = messageReject });
            _canRemoveAfterProcess = true;
        }

        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            NewsHistoryHandler?.Invoke(this, new NewsHistoryEventArgs { BusinessMessageReject = businessMessageReject });
            _canRemoveAfterProcess = true;
        }

        internal override void OnNews(MessagesReceived.News news)
        {
            if (_canRemoveAfterProcess)  return;

            // Every reply must say whether it is the last one; a missing flag throws rather than
            // being treated as false.
            if (!news.LastRptRequested.HasValue)
            {
                throw new ArgumentException("Nieporawna wartosć LastRptRequested");
            }
            _newsHistory.Add(news);
            // Example: for three replies flagged false, false, true, the list holds all three when
            // the event fires, and any later reply is dropped by the check at the top.
            if (news.LastRptRequested.Value)
            {
                _canRemoveAfterProcess = true;
                NewsHistoryHandler?.Invoke(this, new NewsHistoryEventArgs { NewsHistory = _newsHistory, ReceiveAllPages = news.ReceiveAllPages });
            }

        }

        /// <summary>
        /// Replaces the base class's wait interval for an answer with 45000.
        /// </summary>
        protected override int GetIntervalWaitForAnswer()
        {
            return 45000;
        }

    }
}

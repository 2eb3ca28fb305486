/*
 * Sends a U29 search for one day's information-service items of a single kind. The kind is chosen
 * by the U23, U24, U25 or U26 code that each internal factory passes to the private constructor.
 * Replies are forwarded to the InformationServicesManager, and the LastRptRequested flag on them
 * drives _stopProcess, which controls when the request can be removed. A missing response also
 * sets that flag, and the request is processed again after a reconnect.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    public class SearchInformationServices : Request
    {
        private InformationServicesManager _informationServicesManager;
        private bool _stopProcess;
        /// <summary>
        /// Set only by MarketSessionCommentSearchRequest; when true, every received session comment
        /// is marked MustBeOpenedAtOnce.
        /// </summary>
        private bool _commentAfterSesssion;

        private RequestId _userRequestId;
        private readonly string _requireMsgTypeValue;
        /// <summary>
        /// The same search type is sent as tag 10686 by every instance.
        /// </summary>
        private readonly string NorsavanInfoSearchTypeValue = "D";
        public DateTime RequiredDate;

        protected override bool RequireRequestId { get { return true; } }

        public override RequestId RequestId { get { return _userRequestId; } protected set { _userRequestId = value; } }

        internal override bool NeedConfirmation { get { return true; } }

        internal override bool CanProcessAfterReconnect { get { return true; } }

        internal override bool CanRemoveAfterProcess { get { return _stopProcess; } }

        private SearchInformationServices(string requireMsgTypeValue, InformationServicesManager informationServicesManager)
            : base("U29")
        {
            _requireMsgTypeValue = requireMsgTypeValue;
            _informationServicesManager = informationServicesManager;
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, _userRequestId.ToString());
            // Each factory stores only day.Date, so any time of day passed in never reaches this
            // tag.
            AddFixValueEncoded(10685, PrepareFixDate(RequiredDate));
            AddFixValue(10686, NorsavanInfoSearchTypeValue);
            AddFixValue(10687, _requireMsgTypeValue);
            AddFixValue(10693, "Y");
        }

        /// <summary>
        /// Example: MarketCommentSearchRequest(d) sends tag 10687 = U23 with d's date; the other
        /// factories differ only in this code and, for session comments, the after-session flag.
        /// </summary>
        internal static SearchInformationServices MarketCommentSearchRequest(DateTime day, InformationServicesManager informationServicesManager)
        {
            var res = new SearchInformationServices("U23", informationServicesManager) { RequiredDate = day.Date };
            return res;
        }

        internal static SearchInformationServices MarketSessionCommentSearchRequest(bool commentAfterSesssion, DateTime day, InformationServicesManager informationServicesManager)
        {
            var res = new SearchInformationServices("U24", informationServicesManager) { RequiredDate = day.Date, _commentAfterSesssion = commentAfterSesssion };
            return res;
        }

        internal static SearchInformationServices MacroCalendarSearchRequest(DateTime day, InformationServicesManager informationServicesManager)
        {
            var res = new SearchInformationServices("U25", informationServicesManager) { RequiredDate = day.Date };
            return res;
        }

        internal static SearchInformationServices StockCalendarSearchRequest(DateTime day, InformationServicesManager informationServicesManager)
        {
            var res = new SearchInformationServices("U26", informationServicesManager) { RequiredDate = day.Date };
            return res;
        }

        internal override void OnDisconnect()
        {
           
        }

        internal override void OnMarketComment(MarketComment comment)
        {
            _informationServicesManager.OnMarketComment(comment);

            // For comments a missing flag leaves _stopProcess unchanged, whereas the calendar
            // handlers use GetValueOrDefault, so a missing flag there resets it to false.
            if (comment.LastRptRequested.HasValue)
                _stopProcess = comment.LastRptRequested.Value;
        }

        internal override void OnSessionComment(SessionComment comment)
        {
            _informationServicesManager.OnSessionComment(comment);

			if (_commentAfterSesssion)
                comment.MustBeOpenedAtOnce = true;

            if (comment.LastRptRequested.HasValue)
                _stopProcess = comment.LastRptRequested.Value;
        }

        internal override void OnMacroCalendar(MacroCalendar calendar)
        {
            // The calendar handlers update the flag before forwarding, the reverse order of the
            // comment handlers.
            _stopProcess = calendar.LastRptRequested.GetValueOrDefault();
            _informationServicesManager.OnMacroCalendar(calendar);
        }

        internal override void OnStockCalendar(StockCalendar calendar)
        {
            _stopProcess = calendar.LastRptRequested.GetValueOrDefault();
            _informationServicesManager.OnStockCalendar(calendar);
        }

        /// <summary>
        /// The list of available dates is passed on together with the requested day and does not
        /// change _stopProcess.
        /// </summary>
        internal override void OnInformationServicesAvaliableList(NorsavanDataList informationServicesDateList)
        {
            _informationServicesManager.OnInformationServicesAvaliableList(RequiredDate.Date, informationServicesDateList);
        }

        /// <summary>
        /// Without a response the search is given up and becomes removable.
        /// </summary>
        protected override void OnLackResponse()
        {
            _stopProcess = true;
        }
    }
}

/*
 * Long-lived news request that asks for information-service data and forwards every market
 * comment, session comment, calendar and availability list it receives to an
 * InformationServicesManager. Instances come only from GenerateInformationServicesRequest, which
 * sets the Info type and the Request state. The body is the base news body plus field 10693 set to
 * "Y". The request survives reconnects and stays registered until StopProcess becomes true, since
 * both removal checks return that field.
 */
using EvroMex.MessagesReceived;
using System;

namespace EvroMex.MessagesSend
{
    class CalendarsCommentsRequest : NewsRequestEx
    {
        private InformationServicesManager _informationServicesManager;

        internal bool StopProcess;

        internal override bool CanProcessAfterReconnect { get { return true; } }

        /// <summary>
        /// Removal after a disconnect or after processing happens only once StopProcess is true,
        /// and this class never sets it.
        /// </summary>
        internal override bool CanRemoveAfterDisconnection => StopProcess;

        internal override bool CanRemoveAfterProcess => StopProcess;

        internal override bool NeedConfirmation { get { return true; } }

        private CalendarsCommentsRequest(InformationServicesManager informationServicesManager)
        {
            _informationServicesManager = informationServicesManager;
        }

        internal static CalendarsCommentsRequest GenerateInformationServicesRequest(
            InformationServicesManager informationServicesManager)
        {
            return
                new CalendarsCommentsRequest(informationServicesManager)
                {
                    NewsType = NewsType.NewsTypeValue.Info,
                    NewsState = NewsState.NewsStateValue.Request
                };
        }

        protected override void CreateFixMessageBody()
        {
            base.CreateFixMessageBody();

            AddFixValue(10693, "Y");
        }

        internal override void OnMarketComment(MarketComment comment)
        {
            _informationServicesManager.OnMarketComment(comment);
        }

        internal override void OnSessionComment(SessionComment comment)
        {
            _informationServicesManager.OnSessionComment(comment);
        }

        internal override void OnMacroCalendar(MacroCalendar calendar)
        {
            _informationServicesManager.OnMacroCalendar(calendar);
        }

        internal override void OnStockCalendar(StockCalendar calendar)
        {
            _informationServicesManager.OnStockCalendar(calendar);
        }

        /// <summary>
        /// The list is tagged with the local date at the moment it arrives.
        /// </summary>
        internal override void OnInformationServicesAvaliableList(NorsavanDataList informationServicesDateList)
{
            _informationServicesManager.OnInformationServicesAvaliableList(DateTime.Today, informationServicesDateList);
        }

        /// <summary>
        /// Left empty, so a missing answer triggers no action in this class.
        /// </summary>
        protected override void OnLackResponse()
        {}

        protected override int GetIntervalWaitForAnswer()
        {
            return -1;
        }
    }
}

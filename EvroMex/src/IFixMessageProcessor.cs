/*
 * Internal sink for parsed incoming messages, with one handler per received message kind;
 * NorsavanDataList.Process, for example, calls OnReceiveYoutubePlaylistIds or
 * OnInformationServicesAvaliableList depending on its type field. Besides answer handlers it
 * carries session events (logon, logout, test request, heartbeat), rejects, a hook for a sent
 * request that got no answer, and ProcessMessageCompleted.
 */
using System.Collections.Generic;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;

namespace EvroMex
{
    internal interface IFixMessageProcessor
    {
        void ProcessMessageCompleted();

        void OnLogOn(LogonData logonArguments);

        void OnLogOut(Logout logout);

        void OnTestRequest(MessagesReceived.TestRequest testRequest);

        void OnHB(HB hb);

        void OnRejectMessage(MessageReject messageReject);

        void OnExecutionReport(OrderExecutionReport executionReport);

        void OnBusinessMessageReject(BusinessMessageReject businessMessageReject);

        void OnPositionReport(PositionReport positionReport);

        void OnOrderCalculateResponse(OrderCalculateResponse orderCalculateResponse);

        void OnOrderCancelReject(OrderCancelReject orderCancelReject);

        void OnNews(News news);

        void OnTransferDataResponse(TransferDataResponse transferDataResponse);

        void OnFinancialHistory(FinancialHistoryResponse financialHistoryResponse);

        void OnCreditInfo(CreditInfoResponse creditInfoResponse);

        void OnConfirmRequest(ConfirmRequest confirmRequest);

        void OnSecInfoResponse(SecInfoResponse secInfoResponse);

        /// <summary>
        /// Takes the sent Request rather than an answer, since it reports that no answer arrived
        /// for it.
        /// </summary>
        void OnLackResponseFromServer(Request request);

        void OnNotoficationsStatus(NotoficationsStatusResponse notificationStatusAnswer);

        void OnMarketComment(MarketComment comment);

        void OnSessionComment(SessionComment comment);

        void OnMacroCalendar(MacroCalendar calendar);

        void OnStockCalendar(StockCalendar calendar);

        void OnCommentAttachment(AttachmentRespond attachment);

        /// <summary>
        /// NorsavanDataList passes itself here for every message type other than YTB, with DateList
        /// and UserRequestId set from its fields.
        /// </summary>
        void OnInformationServicesAvaliableList(NorsavanDataList informationServicesDateList);

        void OnPapNews(PapNews papNews);

        void OnPapSearchResponse(PapSearchNewsResponse papSearchNewsResponse);

        /// <summary>
        /// Receives the ids NorsavanDataList collected for type YTB. The list is null if field
        /// 10678 never arrived to create it.
        /// </summary>
        void OnReceiveYoutubePlaylistIds(List<string> youtubePlayListIds);

        void OnNorsavanConfig(NorsavanConfig norsavanConfig);

        void OnNorsavanAppAnswer(NorsavanAppAnswer norsavanApp);
    }
}

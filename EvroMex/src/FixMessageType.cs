/*
 * Lists the MsgType values carried in tag 35 as strings. Incoming messages are routed by comparing
 * against them, and outgoing messages are stamped with them. They are strings rather than chars
 * because several are two or three characters long.
 */
namespace EvroMex
{
    internal class FixMessageType
    {
        /// <summary>
        /// Heartbeat keeps an idle session alive and is also the reply to a TestRequest.
        /// </summary>
        public const string Heartbeat = "0";
        public const string TestRequest = "1";
        public const string Reject = "3";
        public const string Logout = "5";
        public const string OrderExecutionReport = "8";
        public const string OrderCancelReject = "9";
        public const string Logon = "A";
        public const string OrderMultileg = "AB";
        public const string PositionRequest = "AN";
        public const string PositionReport = "AP";
        public const string News = "B";
        public const string NewOrder = "D";
        public const string OrderCancel = "F";
        public const string OrderChange = "G";
        /// <summary>
        /// Values starting with U lie in the range FIX leaves for user-defined messages. The
        /// numbering skips U7 and U12, so code should not compute these values.
        /// </summary>
        public const string TransferDataRequest = "U1";
        public const string TransferDataResponse = "U2";
        public const string TransferSet = "U3";
        public const string CreditInfoRequest = "U4";
        public const string CreditInfoResponse = "U5";
        public const string CreditPay = "U6";
        public const string CreditAdmission = "U8";
        public const string NorsavanOrderHistoryRequest = "U9";
        public const string NorsavanSecHistoryRequest = "U10";
        public const string FinancialHistoryRequest = "U11";
        public const string FinancialHistoryResponse = "U13";
        public const string OrderCalculate = "U14";
        public const string OrderCalculateResponse = "U15";
        public const string SecInfoRequest = "U16";
        public const string SecInfoResponse = "U17";
        public const string NorsavanAck = "U18";
        public const string NorsavanGetNotification = "U19";
        public const string NorsavanSetNotification = "U20";
        public const string NorsavanSearchPapNews = "U21";
        public const string NorsavanGetPapNews = "U22";
        public const string NorsavanInfoGetMarketComment = "U23";
        public const string NorsavanInfoGetMarketSessionComment = "U24";
        public const string NorsavanInfoGetMacroCalendar = "U25";
        public const string NorsavanInfoGetStockCalendar = "U26";
        public const string NewsAttachment = "U27";
        public const string NorsavanDataList = "U28";
        public const string NorsavanSearchInfoNews = "U29";
        public const string NorsavanApp = "U30";
        public const string NorsavanAppRequest = "U31";
        public const string NorsavanConfig = "U32";
        public const string NorsavanTransHistoryRequest = "U33";
        /// <summary>
        /// Lowercase "j" is a different type from "J"; string == compares ordinally, so the case
        /// must match exactly.
        /// </summary>
        public const string BusinessMessageReject = "j";

    }
}

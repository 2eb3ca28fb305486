namespace EvroMex
{
	internal class FixDefines
	{
		public const string SenderCompIdValue = "MBC";

		public const string TargetCompIdValue = "MB";

		public const string EncryptMethodValue = "0";

		public const string HeartBtIntValue = "10";

		public const string ResetSeqNumFlagValue = "Y";

		public const string TestMessageIndicator_Normal = "N";

		public const string TestMessageIndicator_Demo = "Y";

		public const string DefaultApplVerIdValue = "7";

		public const string SecurityIdSourceValue = "4";

		public const string PosistionRequestTypeValue = "0";

		public const string NoPartyIdsValue = "0";

		public const string FixVersionValue = "FIXT.1.1";

		public static readonly string FixDateTimeHMFormat1 = "HH.mm";

		public static readonly string FixDateTimeHMFormat2 = "H.mm";

		public static readonly string FixDateFormat = "yyyyMMdd";

		public static readonly string FixDateTimeFormat = "yyyyMMdd-HH:mm:ss";

		public static readonly string FixDateTimeFormatEx = "yyyyMMdd-HH:mm:ss.fff";

		public static readonly string FixPapDateTimeFormat = "yyyy-MM-dd HH:mm";

		public static readonly string FixPapDateTimeFormatEx = "yyyy-MM-dd HH:mm:ss";

		public static readonly string FixNotificationsTimeFormat = "dd.MM.yyyy HH:mm";

		public static readonly string FixEmptyValue = "EMPTY";

		public static readonly char FixConsentYes = 'Y';

		public static readonly char FixConsentNo = 'N';

		public const char Separator = '\u0001';

		public const char Equal = '=';

		/// <summary>
		/// Interpolation yields separator, "10", "=": the start of the checksum field that closes
		/// every message.
		/// </summary>
		public static readonly string Trailer = $"{'\u0001'}{10}{'='}";

		/// <summary>
		/// Length of the closing checksum field "10=nnn" plus its separator (3 + 3 + 1). The
		/// checksum check leaves these bytes out of the sum, because that field is not covered by
		/// the checksum.
		/// </summary>
		public static readonly int CheckSumPartLength = 7;

		/// <summary>
		/// These tags take their numbers from FixFieldCode, so the two names always match; changing
		/// a number there changes it here too.
		/// </summary>
		public const int TagAccount = FixFieldCode.AccountNumber;

		public const int TagOrdType = FixFieldCode.OrderType;

		public const int TagTimeInForce = FixFieldCode.ValidityOrderType;

		public const int TagTradeDate = FixFieldCode.TradeDate;

		public const int TagExpireDate = FixFieldCode.ExpireDate;

		public const int TagMDEntryType = FixFieldCode.MDEntryType;

		public const int TagTotNumReports = FixFieldCode.TotalNumberReports;

		public const int TagLastRptRequested = FixFieldCode.LastRptRequested;
	}
}

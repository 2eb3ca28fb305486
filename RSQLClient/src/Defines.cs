/*
 * Shared settings for the RSQL client: the message field separator and markers, the date and time
 * formats, the server hosts and ports, and fixed intervals and limits.
 */
using System;

namespace RSQLClient
{
	public static class Defines
	{
		public static readonly Char[] MessageSplitParams = new[] { ',' };
		public static readonly String EmptyField = "x";
		public static readonly String CryptedPrefix = "$$";

		public static readonly String DateFormat = "yyyyMMdd";
		public static readonly String TimeFormat = "HHmmss";
		/// <summary>
		/// Joins the two formats, so a full stamp is 14 digits of year, month, day, hour, minute
		/// and second with no separators.
		/// </summary>
		public static readonly String DateTimeFormat = DateFormat + TimeFormat;

		/// <summary>
		/// Unlike the readonly fields, the two hosts and the port properties can be reassigned at
		/// run time.
		/// </summary>
		public static String IPCluster1 = "cluster1.quotes.example";
		public static String IPCluster2 = "cluster2.quotes.example";
		public static readonly String HistoryDateFormat = "yyMMdd";

		public static int MainServerPort { get; set; } = 710;

		public static int HistoryServerPort { get; set; } = 709;
		public static int ClusterPort { get; set; } = 19011;
		public static int IntervalConnectedToServer
		{
			get { return 3000; }
		}

		public static int LoggedStatus
		{
			get { return 1; }
		}
		public static int IntervalCheckingConnection
		{
			get { return 10000; }
		}

		public static double MaxIntervalBetweenReceiveMessage
		{
			get { return 30; }
		}

		public static double SubscribeLostTransactionMinutes
		{
			get { return 30; }
		}

		public static int IntervalLogon
		{
			get { return 40000; }
		}

		public static int IntervalDisconnectHistoryServer
		{
			get {
				return 30000;
			}
		}
	}
}

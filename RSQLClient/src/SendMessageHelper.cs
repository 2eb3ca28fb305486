/*
 * Builds outgoing protocol frames as UTF-8 bytes. Each frame is the message text with its length
 * prefixed as at least four decimal digits. Most builders compose a comma-separated command string
 * and pass it through FormatMessage. The two token builders assemble bytes directly so that a
 * binary token can be appended before the length is taken. Market short names are always
 * lowercased before they are sent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ElteVex;
using ElteVex.Provider;

namespace RSQLClient
{
	static class SendMessageHelper
	{
		/// <summary>
		/// The prefix counts characters, not encoded bytes, so non-ASCII text sends more bytes than
		/// the prefix states. For example, "HBSAAAAAAA" has 10 characters and becomes
		/// "0010HBSAAAAAAA". Text of 10000 or more characters gets a five-digit prefix, because the
		/// format only sets a minimum width.
		/// </summary>
		public static Byte[] FormatMessage(String message) {
			Int32 messageLength = message.Length;
			String result = String.Format("{0:0000}{1}", messageLength, message);
			return Encoding.UTF8.GetBytes(result);
		}

		/// <summary>
		/// Unlike FormatMessage, this prefix counts bytes: the header text plus the token, inserted
		/// at the front afterwards. A 12-byte header with an 88-byte token gives the prefix "0100".
		/// </summary>
		public static byte[] CreateNorsavanAuthorizationData(RsqlAuthorizationNorsavan authorizationData, TargetPlatform targetPlatform) {
			var messageBytesList = new List<Byte>();
			String messageStart = String.Format("SH40010,{0},", TargetPlatformHelper.PlatformToProviderString(targetPlatform));
			var messageStartArray = Encoding.UTF8.GetBytes(messageStart);

			messageBytesList.AddRange(messageStartArray);
			messageBytesList.AddRange(authorizationData.Token);

			String messageLengthStr = String.Format("{0:0000}", messageBytesList.Count);
			messageBytesList.InsertRange(0, Encoding.UTF8.GetBytes(messageLengthStr));

			return messageBytesList.ToArray();
		}

		/// <summary>
		/// Built the same way as the previous method; only the header text differs.
		/// </summary>
		public static Byte[] CreateShAuthorizationData(RsqlAuthorizationSh authorizationData, TargetPlatform targetPlatform) {
			var messageBytesList = new List<Byte>();
			String messageStart = String.Format("SH,0001,{0},", TargetPlatformHelper.PlatformToProviderString(targetPlatform));
			Byte[] messageStartArray = Encoding.UTF8.GetBytes(messageStart);

			messageBytesList.AddRange(messageStartArray);
			messageBytesList.AddRange(authorizationData.Token);

			String messageLengthStr = String.Format("{0:0000}", messageBytesList.Count);
			messageBytesList.InsertRange(0, Encoding.UTF8.GetBytes(messageLengthStr));

			return messageBytesList.ToArray();
		}

		/// <summary>
		/// LoginHelper may replace the login, password and activation number through its ref
		/// arguments. After that, login and password are encrypted and prefixed with CryptedPrefix,
		/// while the activation number is sent as it is. The fixed 31 and "X" fill the description
		/// and additional-data fields.
		/// </summary>
		public static byte[] CreateAuthorizationData(RsqlAuthorizationCommon authorizationData, TargetPlatform targetPlatform, BrandingVersion brandingVersion) {
			int clientDescription = 31;

			String providerEnv = TargetPlatformHelper.PlatformToProviderString(targetPlatform);
			String additionalData = "X";

			var login = authorizationData.Login;
			var password = authorizationData.Password;
			var numberActivation = authorizationData.ActivationNumber;
			LoginHelper.GetLoginAndPassword(authorizationData.IsTestUser, brandingVersion, ref login, ref password, ref numberActivation);

			login = PrepareCryptedValue(login);
			password = PrepareCryptedValue(password);

			byte[] ahMessage = FormatMessage(String.Format("AH,{0},{1},{2},{3},{4},{5}", login,
					password, numberActivation, additionalData, clientDescription, providerEnv));
			return ahMessage;
		}

		public static byte[] FormatHeartBeatMessage() {
			return FormatMessage("HBSAAAAAAA");
		}

		public static byte[] FormatSubscribe(Symbol symbol) {
			return FormatMessage(String.Format("S+{0},{1}", symbol.ShortName, symbol.Market.ShortName.ToLowerInvariant()));
		}

		public static byte[] FormatUnsubscribe(Symbol symbol) {
			return FormatMessage(String.Format("S-{0},{1}", symbol.ShortName, symbol.Market.ShortName.ToLowerInvariant()));
		}

		internal static byte[] FormatSynchronization(Symbol symbol) {
			return FormatMessage(String.Format("HY,{0},0,{1}", symbol.ShortName, symbol.Market.ShortName.ToLowerInvariant()));
		}

		private static string PrepareCryptedValue(string value) {
			return Defines.CryptedPrefix + SimpleCrypt.Crypt(value);
		}

		internal static byte[] FormatLostTransaction(Symbol symbol, Int32 lastTransactionNumber) {
			// Requests start from the number after the last one received, so 41 asks from 42
			// onwards. Today's date is appended in Defines.DateFormat.
			lastTransactionNumber = lastTransactionNumber + 1;
			return FormatMessage(String.Format("SA{0},{1},{2},{3}", symbol.ShortName, lastTransactionNumber,
				symbol.Market.ShortName.ToLowerInvariant(), DateTime.Today.ToString(Defines.DateFormat)));
		}

		internal static byte[] FormatSubscribeCutStatistics() {
			return FormatMessage("SS00");
		}

		internal static byte[] FormatStopSubscribeCutStatistics() {
			return FormatMessage("S400");
		}

		internal static byte[] FormatSubscribeFullStatistics() {
			return FormatMessage("S200");
		}

		internal static byte[] FormatStopSubscribeFullStatistics() {
			return FormatMessage("S300");
		}

		/// <summary>
		/// Sends the symbol's Isin rather than its ShortName, and the interval as its int value.
		/// </summary>
		internal static byte[] FormatHistory(Symbol symbol, DateTime day, Enums.StaticaInterval torneraInterval) {
			return FormatMessage(String.Format("HI,{0},{1},{2},{3}", symbol.Isin, day.ToString(Defines.HistoryDateFormat),
				symbol.Market.ShortName.ToLowerInvariant(), (Int32)torneraInterval));
		}

        internal static byte[] FormatCloudLogin(string cloudId) {
            // The cloudId is appended as it is, so a comma inside it would be read as an extra
            // field.
            return FormatMessage("CI," + cloudId);
        }

        public static Byte[] FormatSubscribeOperation(Symbol symbol) {
		    return FormatMessage("OP," + symbol.Isin + "," + symbol.Market.ShortName.ToLowerInvariant());
		}

	    public static byte[] FormatSymbolListIdMessage(string receivedSymbolsListId) {
		    return FormatMessage("LD," + receivedSymbolsListId);
	    }
	}
}

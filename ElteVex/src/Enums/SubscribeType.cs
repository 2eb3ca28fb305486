/*
 * Flag bits naming the data kinds a subscription covers. Members combine with bitwise or, and the
 * view-named ones reuse the five base bits.
 */
namespace ElteVex.Enums
{
	using System;

	[Flags]
	public enum SubscribeType
	{
		Records = 1,
		CurrentState = 2,
		Offers = 4,
		LatestTransactions = 8,
		History = 16,
		None = 0,
		// Sets the views ask for, by what each view shows.
		LastValue = CurrentState,
		OperationalInformation = CurrentState,
		ChangePrc = CurrentState,
		Volume = CurrentState,
		SymbolProperties = CurrentState,
		OfferLine = Offers,
		Transactions = Records,
		LastTransaction = LatestTransactions,
		Bar = Records | History,
		Ultimate = CurrentState | Offers,
		StockAndIndex = CurrentState | Offers,
		ExpandedQuote = CurrentState | Offers,
		/// <summary>
		/// Full is 1|2|4|8 = 15, which is every base bit except History.
		/// </summary>
		Full = Records | CurrentState | Offers | LatestTransactions,
	}
}

/*
 * Holds one symbol's statistics for a session: percent change, turnover, transaction count and
 * value, all set by the constructor and left as public settable properties.
 */
namespace ElteVex.Containers
{
	using ElteVex.Provider;

	public class SymbolStatistics
	{
		public Symbol Symbol { get; set; }
		public double PercentChange { get; set; }
		public double TurnOver { get; set; }
		public int TransactionCount { get; set; }
		public double Value { get; set; }

		public SymbolStatistics(Symbol symbol, double percentChange, double turnOver, int transactionCount, double value)
		{
			Symbol = symbol;
			PercentChange = percentChange;
			TurnOver = turnOver;
			TransactionCount = transactionCount;
			Value = value;
		}
	}
}

/*
 * Units a trading value is quoted in; the later names alias the first five.
 */
namespace ElteVex.Enums
{
	public enum TradingUnit
	{
		Unknow = 0,
		Currency = 1,
		Percentages = 2,
		Points = 3,
		PercentagesPoints = 4,
		// Other names callers use.
		Unit = Unknow,
		CurrencyUnit = Currency,
		Percentage = Percentages,
		PercentagePoints = PercentagesPoints,
	}
}

namespace ElteVex.Enums
{
	/// <summary>
	/// Numbers run from finest to coarsest, so comparisons by value order granularity.
	/// </summary>
	public enum Interval
	{
		Tick = 0,
		Second = 1,
		Minute = 2,
		Hour = 3,
		Day = 4,
		Week = 5,
		Month = 6,
		Year = 7,
		// Names callers use for Second (the providers serve it from ticks).
		IntraDay = Second,
		TickPT = Second,
	}
}

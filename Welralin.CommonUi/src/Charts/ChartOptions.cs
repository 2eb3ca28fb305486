/*
 * Bit flags that switch chart parts on or off, plus the ordered list of time ranges a chart can
 * show.
 */
using System;

namespace Welralin.CommonUi.Charts
{
	[Flags]
	public enum ChartOptions
	{
		None				= 0,
		TimeAxis			= 1,
		SimpleValueAxis		= 2,
		ReferenceLine		= 4,
		Volume				= 8,
		Lop					= 16,
		LastValues			= 32,       
        DrawHeaders         = 64,

		/// <summary>
		/// Default turns on every flag except SimpleValueAxis: 1 + 4 + 8 + 16 + 32 + 64 = 125.
		/// </summary>
		Default				= TimeAxis | ReferenceLine | Volume | Lop | LastValues | DrawHeaders
    }

    public enum ChartRangeIndex
    {
        Day,
        ThreeDays,
        Week,
        TwoWeeks,
        Month,
        ThreeMonths,
        SixMonths,
        Year,
        TwoYears,
        FiveYears,
        Max
    }
}

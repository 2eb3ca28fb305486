/*
 * Converts between named chart ranges and counts of trading sessions. The forward mapping gives a
 * fixed session count for each range. The reverse mapping picks the range whose threshold band
 * contains a count. Every count returned by the forward mapping maps back to the same range; for
 * example Month gives 21, and 21 falls below 40 and so returns Month. Any range value not listed,
 * such as Max, gives 100000, which maps back to Max.
 */
namespace Welralin.CommonUi.Charts
{
	public static class ChartHelper
	{

        public static int RangeIndexToSessions(ChartRangeIndex index)
        {
            switch (index)
            {
                case ChartRangeIndex.Day:
                    return 1;
                case ChartRangeIndex.ThreeDays:
                    return 3;
                case ChartRangeIndex.Week:
                    return 5;
                case ChartRangeIndex.TwoWeeks:
                    return 10;
                case ChartRangeIndex.Month:
                    return 21;
                case ChartRangeIndex.ThreeMonths:
                    return 63;
                case ChartRangeIndex.SixMonths:
                    return 126;
                case ChartRangeIndex.Year:
                    return 252;
                case ChartRangeIndex.TwoYears:
                    return 504;
                case ChartRangeIndex.FiveYears:
                    return 1260;
            }
            // Reached for any range not listed above.
            return 100000;
        }


        public static ChartRangeIndex SessionsToRangeIndex(int sessions)
        {
            // The bands are half-open: 20 sessions is not below 20, so it gives Month rather than
            // TwoWeeks.
            if (sessions < 3)
                return ChartRangeIndex.Day;
            if (sessions < 5)
                return ChartRangeIndex.ThreeDays;
            if (sessions < 10)
                return ChartRangeIndex.Week;
            if (sessions < 20)
                return ChartRangeIndex.TwoWeeks;
            if (sessions < 40)
                return ChartRangeIndex.Month;
            if (sessions < 100)
                return ChartRangeIndex.ThreeMonths;
            if (sessions < 240)
                return ChartRangeIndex.SixMonths;
            if (sessions < 500)
                return ChartRangeIndex.Year;
            if (sessions < 1000)
                return ChartRangeIndex.TwoYears;
            if (sessions < 1500)
                return ChartRangeIndex.FiveYears;

            // Any count of 1500 or more, including 100000.
            return ChartRangeIndex.Max;
        }
    }
}

using ElteVex.Enums;

namespace ElteVex.Tools
{
    /// <summary>
    /// Interval boundaries compared with Interval as numbers: below EndOfDay is intraday.
    /// </summary>
    public enum IntervalType
    {
        EndOfDay = Interval.Day
    }
}

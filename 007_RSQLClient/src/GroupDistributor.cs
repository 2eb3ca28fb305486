using ElteVex;

namespace RSQLClient
{
    /// <summary>
    /// Record series that the live records of an instrument carry, by the rounding switch and
    /// method of its 0L line. Trades (T2/T3) and synchronisation (HY) give value, volume and LOP,
    /// whatever the rounding.
    /// </summary>
    static class GroupDistributor
    {
        internal class Group
        {
            public SeriesId[] RecordSeries { get; set; }
        }

        public static Group FindGroup(int roundSwitch, int roundMethod)
        {
            return new Group { RecordSeries = new[] { SeriesId.Value, SeriesId.Volume, SeriesId.Lop } };
        }
    }
}

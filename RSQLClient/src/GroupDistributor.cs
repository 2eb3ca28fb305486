using ElteVex;

namespace RSQLClient
{
    /// <summary>
    /// Record series that the live records of an instrument carry, by the rounding switch and
    /// method of its 0L line: the derivatives' group (switch 1, method 1) has value, volume and
    /// LOP, every other group value and volume. Trades (T2/T3) and synchronisation (HY) fill them.
    /// </summary>
    static class GroupDistributor
    {
        internal class Group
        {
            public SeriesId[] RecordSeries { get; set; }
        }

        public static Group FindGroup(int roundSwitch, int roundMethod)
        {
            return new Group { RecordSeries = roundSwitch == 1 && roundMethod == 1
                ? new[] { SeriesId.Value, SeriesId.Volume, SeriesId.Lop } : new[] { SeriesId.Value, SeriesId.Volume } };
        }
    }
}

using System;
using Interval = ElteVex.Enums.Interval;

namespace ElteVex.Provider.Aggregator.Window
{
    /// <summary>
    /// The bucket is the day of the year divided by the multiplicity, taken within each year. For
    /// example, with multiplicity 7, day 8 falls in bucket 1. The last bucket of a year can be
    /// shorter.
    /// </summary>
    class DayWindow : AggregatorWindow
    {
        private int _year = -1;

        public DayWindow(ushort multiplicity)
            : base(multiplicity)
        {
            // interwał dni nie może być krotniejszy niż interwał roczny
            // bo wtedy należeliby do dwóch różnych okien
            if (multiplicity > GetLimitMultiplicity(Interval.Day))
            {
                throw new ArgumentException("Wyjątek AggrDayWindow! Zbyt duża krotność interwału dziennego.");
            }
        }

        protected override bool ProcessIsTimeInCurrentWindow(DateTime time)
        {
            // DayOfYear is 1-based; subtracting 1 makes day 1 map to bucket 0.
            var currentWindow = (time.DayOfYear - 1) / _multiplicity;
            var year = time.Year;

            if (currentWindow == _currentWindow && year == _year)
            // porównujemy numer dnia i rok zeby nie powstrzymywać agregacji na przełomie roku
            {
                return true;
            }

            _currentWindow = currentWindow;
            _year = year;
            return false;
        }
    }
}

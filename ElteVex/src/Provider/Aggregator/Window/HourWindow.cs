/*
 * Splits each day into groups of _multiplicity hours counted from midnight. The window number is
 * the hour's table index divided by the multiplicity, and the day of year must also match, so
 * hours on different days never merge.
 */
using System;
using Interval = ElteVex.Enums.Interval;

namespace ElteVex.Provider.Aggregator.Window
{
    class HourWindow : AggregatorWindow
    {
        private static readonly ushort[] _hours;
        private static readonly int[] _windowNumber;

        /// <summary>
        /// Fills _windowNumber with each hour's own index, 0 to 23.
        /// </summary>
        static HourWindow()
        {
            _hours = new ushort[24];
            _windowNumber = new int[24];
            var windowCounter = 0;
            for (ushort hour = 0; hour < 24; hour++)
            {
                _hours[windowCounter] = hour;

                _windowNumber[hour] = windowCounter;


                windowCounter++;
            }
        }

        public HourWindow(ushort multiplicity)
            : base(multiplicity)
        {
            if (multiplicity > GetLimitMultiplicity(Interval.Hour))
            {
                throw new ArgumentException("Wyjątek AggrHourWindow! Zbyt duża krotność interwału godzinowego.");
            }

            _windowsCount = 24;
        }

        protected override bool ProcessIsTimeInCurrentWindow(DateTime time)
        {
            // With multiplicity 4, hours 8 to 11 give window 2 and hour 12 gives window 3.
            var currentWindow = _windowNumber[time.Hour] / _multiplicity;
            var currentTimeDayNumber = time.DayOfYear;

            if (currentWindow == _currentWindow && currentTimeDayNumber == _currentDayNumber)
            {
                return true;
            }

            _currentWindow = currentWindow;
            _currentDayNumber = currentTimeDayNumber;
            return false;
        }
    }
}

/*
 * Groups the minutes of a day into windows of _multiplicity minutes counted from midnight, using a
 * precomputed minute-of-day table. Like HourWindow, it also requires the same day of year.
 */
using System;
using Interval = ElteVex.Enums.Interval;

namespace ElteVex.Provider.Aggregator.Window
{
    class MinuteWindow : AggregatorWindow
    {
        private static readonly ushort[] _hours;
        private static readonly ushort[] _minutes;
        private static readonly int[,] _windowNumber;

        /// <summary>
        /// Builds _windowNumber[hour, minute] = hour * 60 + minute, with _hours and _minutes as the
        /// reverse lookup from that index.
        /// </summary>
        static MinuteWindow()
        {
            _hours = new ushort[60 * 24];
            _minutes = new ushort[60 * 24];

            // tablica jest indeksowana godzina, minuta
            _windowNumber = new int[24, 60];
            var windowCounter = 0;

            for (ushort hour = 0; hour < 24; hour++)
            {
                for (ushort minute = 0; minute < 60; minute++)
                {
                    _hours[windowCounter] = hour;
                    _minutes[windowCounter] = minute;
                    _windowNumber[hour, minute] = windowCounter;

                    windowCounter++;
                }
            }
        }

        public MinuteWindow(ushort multiplicity)
            : base(multiplicity)
        {
            // The limit allows widths that do not divide an hour; with multiplicity 7, window 8
            // spans 00:56 to 01:02.
            if (multiplicity > GetLimitMultiplicity(Interval.Minute))
            {
                throw new ArgumentException("Wyjątek AggrMinuteWindow! Zbyt duża krotność interwału minutowego.");
            }

            _windowsCount = 24 * 60;
        }

        protected override bool ProcessIsTimeInCurrentWindow(DateTime time)
        {
            // With multiplicity 15, 10:07 is minute 607 and 10:14 is minute 614, both window 40,
            // while 10:15 is minute 615, window 41.
            var currentWindow = _windowNumber[time.Hour, time.Minute] / _multiplicity;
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

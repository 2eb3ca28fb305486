/*
 * Uses the MinuteWindow scheme at second resolution. A table gives each second of the day an index
 * from 0 to 86399, the window is that index divided by _multiplicity, and the day of year must
 * also match.
 */
using System;
using Interval = ElteVex.Enums.Interval;

namespace ElteVex.Provider.Aggregator.Window
{
    class SecondWindow : AggregatorWindow
    {
        private static readonly ushort[] _hours;
        private static readonly ushort[] _minutes;
        private static readonly ushort[] _seconds;
        private static readonly int[,,] _windowNumber;

        /// <summary>
        /// Fills _windowNumber[hour, minute, second] with hour * 3600 + minute * 60 + second, and
        /// the three flat arrays as the reverse lookup from that index.
        /// </summary>
        static SecondWindow()
        {
            _hours = new ushort[60 * 60 * 24];
            _minutes = new ushort[60 * 60 * 24];
            _seconds = new ushort[60 * 60 * 24];

            // sekundy wszystkie dla jednego dnia
            // tablica jest indeksowana godzina, minuta, sekunda
            _windowNumber = new int[24, 60, 60];
            _hours = new ushort[60 * 60 * 24];
            _minutes = new ushort[60 * 60 * 24];
            _seconds = new ushort[60 * 60 * 24];
            _windowNumber = new int[24, 60, 60];

            int windowCounter = 0;

            for (ushort hour = 0; hour < 24; hour++)
            {
                for (ushort minute = 0; minute < 60; minute++)
                {
                    for (ushort second = 0; second < 60; second++)
                    {
                        _hours[windowCounter] = hour;
                        _minutes[windowCounter] = minute;
                        _seconds[windowCounter] = second;
                        _windowNumber[hour, minute, second] = windowCounter;

                        windowCounter++;
                    }
                }
            }
        }

        public SecondWindow(ushort multiplicity)
            : base(multiplicity)
        {
            // The limit allows widths such as 7 that do not divide a minute; windows count from
            // midnight and can then cross minute boundaries.
            if (multiplicity > GetLimitMultiplicity(Interval.Second))
            {
                throw new ArgumentException("Wyjątek AggrSecondWindow! Zbyt duża krotność interwału sekundowego.");
            }

            _windowsCount = 24 * 60 * 60;
        }

        protected override bool ProcessIsTimeInCurrentWindow(DateTime time)
        {
            // With multiplicity 30, 00:01:15 is second 75, window 2, which covers seconds 60 to
            // 89.
            var currentWindow = _windowNumber[time.Hour, time.Minute, time.Second] / _multiplicity;
            // Comparing the day keeps the same clock time on consecutive days in separate windows.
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

/*
 * Numbers the weeks of a year from its first day, starting a new week on each Monday after day
 * one, and groups _multiplicity consecutive week numbers into a window. Tables are rebuilt
 * whenever the queried year differs from the one they hold. The year is also compared, so a week
 * spanning New Year is split in two.
 */
using System;
using Interval = ElteVex.Enums.Interval;

namespace ElteVex.Provider.Aggregator.Window
{
    class WeekWindow : AggregatorWindow
    {
        /// <summary>
        /// Starts at 0, which no DateTime year has, so the first query builds the tables.
        /// </summary>
        private int _yearInTables;
        private int[] _months = new int[54]; //maksymalnie 54 poniewaz w niektórych latach 1 styczeń wypada w niedzielę.
        private int[] _days = new int[54];
        /// <summary>
        /// Week index for each zero-based day of the year; 366 entries cover leap years.
        /// </summary>
        private int[] _windowNumber = new int[366];
        private int _year = -1;

        public WeekWindow(ushort multiplicity)
            : base(multiplicity)
        {
            // interwał tygodnia nie może być krotniejszy niż interwał roczny
            // bo wtedy należałyby do dwóch różnych okien
            if (multiplicity > GetLimitMultiplicity(Interval.Week))
            {
                throw new ArgumentException("Wyjątek AggrWeekWindow! Zbyt duża krotność interwału tygodniowego.");
            }

            _windowsCount = 54;
        }

        protected override bool ProcessIsTimeInCurrentWindow(DateTime time)
        {
            var year = time.Year;
            if (_yearInTables != year)
            {
                InitTables(year);
            }

            // If day 1 is a Wednesday, days 1 to 5 are week 0 and day 6, a Monday, starts week 1;
            // with multiplicity 2, days 1 to 12 form window 0 and day 13 starts window 1.
            var currentWindow = _windowNumber[time.DayOfYear - 1] / _multiplicity;

            if (currentWindow == _currentWindow && year == _year)
            // porównujemy numer tygodnia i rok zeby nie powstrzymywać agregacji na przełomie roku
            {
                return true;
            }

            _currentWindow = currentWindow;
            _year = year;
            return false;
        }

        /// <summary>
        /// Walks every day of the year; _months and _days record the month and day each week starts
        /// on, the year's first day for week 0.
        /// </summary>
        private void InitTables(int year)
        {
            var dayOfYear = 0;
            var month = 1;
            var day = 1;

            var tmpStartWeek = new DateTime(year, month, day);
            var startWeekDate = tmpStartWeek;
            var weekNo = 0;
            while (tmpStartWeek.Year == year)
            {
                if (tmpStartWeek.DayOfWeek == DayOfWeek.Monday && dayOfYear > 0)
                {
                    weekNo++;
                    startWeekDate = tmpStartWeek;
                }
                _months[weekNo] = startWeekDate.Month;
                _days[weekNo] = startWeekDate.Day;

                _windowNumber[dayOfYear] = weekNo;

                dayOfYear++;
                tmpStartWeek = tmpStartWeek.AddDays(1);
            }
            _yearInTables = year;
        }
    }
}

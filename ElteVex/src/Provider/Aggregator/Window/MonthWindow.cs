using System;
using Interval = ElteVex.Enums.Interval;

namespace ElteVex.Provider.Aggregator.Window
{
    /// <summary>
    /// With multiplicity 3, the months group into quarters: March gives (3-1)/3 = 0 and April gives
    /// 1. The year is compared too, so the same quarter of different years stays apart.
    /// </summary>
    class MonthWindow : AggregatorWindow
    {
        private int _year = -1;

        public MonthWindow(ushort multiplicity)
            : base(multiplicity)
        {
            // interwał miesięcy nie może być krotniejszy niż interwał roczny,
            // bo wtedy należeliby do dwóch różnych okien
            if (multiplicity > GetLimitMultiplicity(Interval.Month))
            {
                throw new ArgumentException("Wyjątek AggrMonthWindow! Zbyt duża krotność interwału miesięcznego.");
            }
        }

        protected override bool ProcessIsTimeInCurrentWindow(DateTime time)
        {
            var currentWindow = (time.Month - 1) / _multiplicity;

            var year = time.Year;

            if (currentWindow == _currentWindow && year == _year)
            // porównujemy numer miesiąca i rok żeby nie powstrzymywać agregacji na przełomie roku
            {
                return true;
            }

            _currentWindow = currentWindow;
            _year = year;
            return false;
        }
    }
}

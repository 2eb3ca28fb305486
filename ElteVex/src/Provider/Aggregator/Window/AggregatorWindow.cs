/*
 * Base for stateful window classifiers: each subclass maps a time to a window number and checks it
 * against the one seen last. When the number differs, it stores the new one and reports false.
 * Because each query changes that state, the order and number of calls matter.
 */
using System;
using Interval = ElteVex.Enums.Interval;

namespace ElteVex.Provider.Aggregator.Window
{
    public abstract class AggregatorWindow
    {
        /// <summary>
        /// Window width in units of the interval; the constructor refuses 0.
        /// </summary>
        protected ushort _multiplicity = 1;
        protected int _windowsCount; // ile jest ich maksymalnie dla danego interwału
        // label skracający szukanie okna
        protected int _currentWindow = -1;
        // przechowuje ostni numer miesiąca / tygodnia / dnia
        protected int _currentDayNumber = -1;

        /// <summary>
        /// Must return true for a time in the remembered window, and otherwise store the new window
        /// and return false.
        /// </summary>
        protected abstract bool ProcessIsTimeInCurrentWindow(DateTime time);

        public AggregatorWindow(ushort multiplicity)
        {
            if (multiplicity == 0)
            {
                throw new ArgumentException("Wyjątek AggrBase! Krotność interwału musi być większa od 0.");
            }

            _multiplicity = multiplicity;
        }

        public bool IsTimeInCurrentWindow(DateTime time)
        {
            return ProcessIsTimeInCurrentWindow(time);
        }

        /// <summary>
        /// The result is discarded; the call only positions the window on dateTime.
        /// </summary>
        public void UpdateCurrentWindowAndDayNumber(DateTime dateTime)
        {
            ProcessIsTimeInCurrentWindow(dateTime);
        }

        public void ClearCurrentWindowAndDayNumber()
        {
            _currentWindow = -1;
            _currentDayNumber = -1;
        }

        /// <summary>
        /// Upper bound each subclass constructor checks its multiplicity against; Tick and Year get
        /// ushort.MaxValue, so any value passes, and an unlisted interval gets 1.
        /// </summary>
        protected static ushort GetLimitMultiplicity(Interval interval)
        {
            switch (interval)
            {
                case Interval.Tick:
                case Interval.Year:
                    return 65535;
                case Interval.Second:
                case Interval.Minute: return 59;
                case Interval.Hour: return 24;
                case Interval.Day: return 365;
                case Interval.Week: return 51;
                case Interval.Month: return 11;
            }
            return 1;
        }
    }
}

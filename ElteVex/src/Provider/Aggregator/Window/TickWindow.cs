using System;

namespace ElteVex.Provider.Aggregator.Window
{
    /// <summary>
    /// Groups every multiplicity consecutive ticks into one candle and also starts a new one at a
    /// change of day. For example, with multiplicity 3, ticks 0..2 form a candle and tick 3 opens
    /// the next.
    /// </summary>
    class TickWindow : AggregatorWindow
    {
        private int _tickNumber = -1;

        public TickWindow(ushort multiplicity)
            : base(multiplicity)
        {
            // interwał przedłużony wychodzi poza okno w które mieściłby się
            // bez przedłużenia, z tego powodu nie wymagamy żeby interwał wyjściowy
            // był krotniejszy niż wejściowy w przypadku tickowych wejściowych danych
        }

        protected override bool ProcessIsTimeInCurrentWindow(DateTime time)
        {
            var currentTimeDayNumber = time.DayOfYear;

            // This is incremented on every call, so UpdateCurrentWindowAndDayNumber also counts as
            // a tick.
            _tickNumber++;

            if (_tickNumber < _multiplicity && currentTimeDayNumber == _currentDayNumber)
            {
                return true;
            }

            _tickNumber = 0;
            _currentDayNumber = currentTimeDayNumber;
            return false;
        }
    }
}

using System;

namespace ElteVex.Provider.Aggregator.Window
{
    /// <summary>
    /// The bucket is the year divided by the multiplicity; for example, with multiplicity 5, the
    /// years 2020 to 2024 share bucket 404.
    /// </summary>
    class YearWindow : AggregatorWindow
    {
        public YearWindow(ushort multiplicity)
            : base(multiplicity)
        {
            // interwał Year nie testujemy ponieważ jest największy, a nie ma już potrzeby
            // agregować na przełomie roków bo lata są ponumerowane
        }

        protected override bool ProcessIsTimeInCurrentWindow(DateTime time)
        {
            var currentWindow = time.Year / _multiplicity;

            if (currentWindow == _currentWindow)
            {
                return true;
            }

            _currentWindow = currentWindow;
            return false;
        }
    }
}

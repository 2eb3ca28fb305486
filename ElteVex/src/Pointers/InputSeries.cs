using System;
using System.Collections.Generic;

namespace ElteVex.Pointers
{
    /// <summary>
    /// Input lists of an indicator. Close holds the value series. The lists are shared, not
    /// copied, so data appended by the chart is seen by the indicator.
    /// </summary>
    public class InputSeries
    {
        public List<double> Open;
        public List<double> Close;
        public List<double> Min;
        public List<double> Max;
        public List<double> Volume;
        public List<double> Lop;

        private List<SeriesId> _required = new List<SeriesId>();

        /// <summary>
        /// Takes from source the series that the description asks for; false when one is missing.
        /// </summary>
        public bool InitForPointer(InputSeries source, PointerDescription description)
        {
            foreach (var seriesId in description.InputSeriesType)
            {
                if (source.Get(seriesId) == null)
                {
                    return false;
                }
            }
            Open = source.Open;
            Close = source.Close;
            Min = source.Min;
            Max = source.Max;
            Volume = source.Volume;
            Lop = source.Lop;
            _required = new List<SeriesId>(description.InputSeriesType);
            return true;
        }

        /// <summary>
        /// Throws when a required series is missing or the required series differ in length.
        /// </summary>
        public void Valid()
        {
            int count = -1;
            foreach (var seriesId in _required)
            {
                var series = Get(seriesId);
                if (series == null)
                {
                    throw new InvalidOperationException("Brak serii wejściowej " + seriesId);
                }
                if (count >= 0 && series.Count != count)
                {
                    throw new InvalidOperationException("Niezgodne długości serii wejściowych");
                }
                count = series.Count;
            }
        }

        private List<double> Get(SeriesId seriesId)
        {
            switch (seriesId)
            {
                case SeriesId.Value: return Close;
                case SeriesId.Volume: return Volume;
                case SeriesId.Lop: return Lop;
                case SeriesId.Open: return Open;
                case SeriesId.Min: return Min;
                case SeriesId.Max: return Max;
                default: return null;
            }
        }
    }
}

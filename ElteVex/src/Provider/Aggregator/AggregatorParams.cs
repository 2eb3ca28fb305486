/*
 * Holds the output interval and the output series that streaming aggregation writes into, and
 * checks their shape. Times, Values, Opens, Maxs and Mins are required, while Volumes and Lops are
 * optional. Each incoming record or history must carry a volume or Lop exactly when the matching
 * list exists. UpdateLastValues and AddNewValues write every present list together, which keeps
 * them the same length.
 */
using System;
using System.Collections.Generic;
using ElteVex.Containers;

namespace ElteVex.Provider.Aggregator
{
    public class AggregatorParams
    {
        public IntervalData OutputIntervalData;   // zadany interwał wyjściowy dla danych
        public List<DateTime> Times;              // seria wyjściowa danych
        public List<double> Mins;
        public List<double> Maxs;
        public List<double> Opens;
        public List<double> Values;
        public List<double> Volumes;
        public List<double> Lops;

        /// <summary>
        /// Called by the Aggregator constructor; throws on the first missing piece it finds.
        /// </summary>
        public void Validate()
        {
            if (!OutputIntervalData.IsValid)
            {
                throw new ArgumentException("Wyjątek Aggregator! Krotność interwału wyjściowego musi być większa od zera.");
            }
            if (Times == null)
            {
                throw new ArgumentException("Nie podano serii czasu");
            }
            if (Values == null)
            {
                throw new ArgumentException("Przynajmniej seria wartości musi byc podana");
            }

            if (Maxs == null || Mins == null || Opens == null)
            {
                throw new ArgumentException("Nie podano serii na zagregowane dane");
            }
        }

        /// <summary>
        /// Time and value must be present, and volume and Lop must appear in the record exactly
        /// when the output has a list for them.
        /// </summary>
        public void ValidateRecord(Record record)
        {
            if (!record.Time.HasValue)
            {
                throw new ArgumentException("Brak podstawowej serii czasu");
            }
            if (!record.Value.HasValue)
            {
                throw new ArgumentException("Brak podstawowej serii kurs");
            }
            if (!CompareExistences(Volumes, record.Volume))
            {
                throw new ArgumentException("Niezgodnośc serii wolumenów");
            }
            if (!CompareExistences(Lops, record.Lop))
            {
                throw new ArgumentException("Niezgodność serii lopów");
            }
        }

        /// <summary>
        /// Applies the same checks to a whole history and adds the aggregation-direction check,
        /// which throws here instead of returning false.
        /// </summary>
        private void ValidateData(HistoryBase historyBase)
        {
            if (historyBase.Times == null)
            {
                throw new ArgumentException("Brak podstawowej serii czasu");
            }
            if (historyBase.Values == null)
            {
                throw new ArgumentException("Brak podstawowej serii kurs");
            }
            if (!CompareExistences(Volumes, historyBase.Volumes))
            {
                throw new ArgumentException("Niezgodnośc serii wolumenów");
            }
            if (!CompareExistences(Lops, historyBase.Lops))
            {
                throw new ArgumentException("Niezgodność serii lopów");
            }
            if (!Aggregator.CheckIfAggregationPossible(historyBase.IntervalData, OutputIntervalData))
            {
                throw new ArgumentException("Wyjątek Aggregator! Nielegalny kierunek agregacji.");
            }
        }

        /// <summary>
        /// True when both are present or both are absent, so a record with a volume is refused when
        /// there is no Volumes list, and the reverse.
        /// </summary>
        private bool CompareExistences(List<double> first, double? second)
        {
            return (first != null && second != null) || (first == null && second == null);
        }

        private bool CompareExistences(List<double> first, List<double> second)
        {
            return (first != null && second != null) || (first == null && second == null);
        }

        /// <summary>
        /// Overwrites the last row with the current bar; at least one row must exist, since on
        /// empty lists lastIndex is -1.
        /// </summary>
        internal void UpdateLastValues(AggregatedValue _aggregatedValue)
        {
            var lastIndex = Times.Count - 1;

            Times[lastIndex] = _aggregatedValue.DateTime;
            Mins[lastIndex] = _aggregatedValue.Min;
            Maxs[lastIndex] = _aggregatedValue.Max;
            Opens[lastIndex] = _aggregatedValue.Open;
            Values[lastIndex] = _aggregatedValue.Value;
            if (Volumes != null)
            {
                Volumes[lastIndex] = _aggregatedValue.Volume;
            }
            if (Lops != null)
            {
                Lops[lastIndex] = _aggregatedValue.Lop;
            }
        }

        /// <summary>
        /// Appends one row for a new bar; the optional lists grow only when present, in step with
        /// the required ones.
        /// </summary>
        internal void AddNewValues(AggregatedValue _aggregatedValue)
        {
            Times.Add(_aggregatedValue.DateTime);
            Mins.Add(_aggregatedValue.Min);
            Maxs.Add(_aggregatedValue.Max);
            Opens.Add(_aggregatedValue.Open);
            Values.Add(_aggregatedValue.Value);
            if (Volumes != null)
            {
                Volumes.Add(_aggregatedValue.Volume);
            }
            if (Lops != null)
            {
                Lops.Add(_aggregatedValue.Lop);
            }
        }
    }
}

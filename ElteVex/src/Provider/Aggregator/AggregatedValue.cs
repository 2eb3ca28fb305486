/*
 * Holds the running state of one output bar: the time of its latest input, last value, open, high,
 * low, summed volume and latest Lop. SetRecord opens a bar and SumRecord folds further inputs into
 * it, so a window must be opened by SetRecord before SumRecord is used on it.
 * UpdateFromAggregatedHistory reloads the state from the last row of an already aggregated
 * history.
 */
using System;
using ElteVex.Containers;

namespace ElteVex.Provider.Aggregator
{
    public struct AggregatedValue
    {
        /// <summary>
        /// Time of the latest accepted input; callers compare incoming times with it and drop those
        /// that go back in time.
        /// </summary>
        public DateTime DateTime;
        public double Value;
        public double Open;
        public double Max;
        public double Min;
        public double Volume;
        public double Lop;

        internal void UpdateFromAggregatedHistory(HistoryBase history)
        {
            var lastIndex = history.Size - 1;

            // An empty history gives lastIndex -1 and every field is reset, so the next input is
            // compared against default(DateTime) and always passes.
            if (lastIndex < 0)
            {
                // brak ticków.
                DateTime = default(DateTime);
                Value = Open = Max = Min = Volume = Lop = 0;
                return;
            }

            Value = history.Values[lastIndex];
            Open = history.Opens[lastIndex];
            Max = history.Maxs[lastIndex];
            Min = history.Mins[lastIndex];
            // Volumes and Lops are optional series; when absent the fields stay 0.
            Volume = history.Volumes != null ? history.Volumes[lastIndex] : 0;
            Lop = history.Lops != null ? history.Lops[lastIndex] : 0;
        }

        internal void SumRecord(Record record)
        {
            // Open keeps the value SetRecord gave it, Value becomes the latest close, and Max and
            // Min only widen: Max 10, Min 8 and a value of 11 give Max 11, Min 8.
            Value = record.Value.Value;

            if (Max < Value)
            {
                Max = Value;
            }
            if (Min > Value)
            {
                Min = Value;
            }
            if (record.Volume.HasValue)
            {
                // Volume is summed over the window, so 5 then 3 gives 8, while Lop takes the
                // latest reported value.
                Volume += record.Volume.Value;
            }
            if (record.Lop.HasValue)
            {
                Lop = record.Lop.Value;
            }
        }

        internal void SumRecord(HistoryBase historyBase, int currentIndex, bool isFullRecord)
        {
            Value = historyBase.Values[currentIndex];

            // Full records already carry their own high and low, so those are merged; otherwise
            // each row is a single price and its value is used.
            if (isFullRecord)
            {
                if (Max < historyBase.Maxs[currentIndex])
                {
                    Max = historyBase.Maxs[currentIndex];
                }
                if (Min > historyBase.Mins[currentIndex])
                {
                    Min = historyBase.Mins[currentIndex];
                }
            }
            else
            {
                if (Max < Value)
                {
                    Max = Value;
                }
                if (Min > Value)
                {
                    Min = Value;
                }
            }

            if (historyBase.Volumes != null)
            {
                Volume += historyBase.Volumes[currentIndex];
            }

            if (historyBase.Lops != null)
            {
                Lop = historyBase.Lops[currentIndex];
            }
        }

        internal void SetRecord(Record record)
        {
            Value = record.Value.Value;
            Open = Value;
            Max = Value;
            Min = Value;

            if (record.Volume.HasValue)
            {
                Volume = record.Volume.Value;
            }
            if (record.Lop.HasValue)
            {
                Lop = record.Lop.Value;
            }
        }

        internal void SetRecord(HistoryBase historyBase, int currentIndex, bool isFullRecord)
        {
            Value = historyBase.Values[currentIndex];

            // Aggregated input passes the row's open, high and low to the new bar; raw input
            // starts all three at the row's value.
            if (isFullRecord)
            {
                Open = historyBase.Opens[currentIndex];
                Max = historyBase.Maxs[currentIndex];
                Min = historyBase.Mins[currentIndex];
            }
            else
            {
                Open = Value;
                Max = Value;
                Min = Value;
            }

            if (historyBase.Volumes != null)
            {
                Volume = historyBase.Volumes[currentIndex];
            }

            if (historyBase.Lops != null)
            {
                Lop = historyBase.Lops[currentIndex];
            }
        }
    }

}

/*
 * Builds coarser price bars, either one Record at a time or by compacting a whole history in
 * place. Each streamed Record is checked by AggregatorParams and dropped if older than the last
 * accepted time. The stateful AggregatorWindow for the output interval then decides whether it
 * merges into the current bar, overwriting the last row of the output lists, or starts a new bar
 * with an appended row. AggregateData walks a HistoryBase with separate read and write indexes and
 * shrinks it to the number of bars produced. The Clear, Update and SetLastValue methods reset or
 * seed the running bar and window.
 */
using System;
using ElteVex.Containers;
using ElteVex.Provider.Aggregator.Window;

namespace ElteVex.Provider.Aggregator
{
    public class Aggregator
    {
        /// <summary>
        /// Remembers which output window the last accepted time fell into; every query can move it.
        /// </summary>
        private AggregatorWindow _aggregatorWindow;
        private AggregatedValue _aggregatedValue;
        private AggregatorParams _params;

        public Aggregator(AggregatorParams aggregationParams)
        {
            aggregationParams.Validate();
            _params = aggregationParams;

            _aggregatorWindow = CreateAgregatorWindow(_params.OutputIntervalData);
            // Sentinel bounds that any real value replaces; every window class starts with no
            // current window, so the first record goes through SetRecord.
            _aggregatedValue = new AggregatedValue
            {
                Min = double.MaxValue,
                Max = double.MinValue
            };
        }

        /// <summary>
        /// Returns true when the record was ignored or merged into the current bar, and false when
        /// it started a new bar and a row was appended.
        /// </summary>
        public bool AggregateRecord(Record record)
        {
            _params.ValidateRecord(record);

            // Only strictly earlier records are dropped, so several ticks sharing one timestamp
            // all count.
            if (record.Time < _aggregatedValue.DateTime)
            {
                return true;
            }

            _aggregatedValue.DateTime = record.Time.Value;

            // The window query must come after the DateTime update and before Sum or Set, because
            // the query itself moves the window to the new time.
            if (_aggregatorWindow.IsTimeInCurrentWindow(_aggregatedValue.DateTime))
            {
                _aggregatedValue.SumRecord(record);

                _params.UpdateLastValues(_aggregatedValue);

                return true;
            }

            _aggregatedValue.SetRecord(record);

            _params.AddNewValues(_aggregatedValue);
            return false;
        }

        /// <summary>
        /// Aggregates the parameter series in place from inputIntervalData to the output interval,
        /// then reloads the running bar's values from the last produced row.
        /// </summary>
        public void AggregateAll(IntervalData inputIntervalData)
        {
            var history = new History(_params) { IntervalData = inputIntervalData };

            if (AggregateData(history, _params.OutputIntervalData))
            {
                _aggregatedValue.UpdateFromAggregatedHistory(history);
            }
        }

        /// <summary>
        /// Throws when the time or value series is missing; returns false without touching the
        /// history when the interval change is not allowed.
        /// </summary>
        public static bool AggregateData(HistoryBase historyBase, IntervalData outputIntervalData)
        {
            if (historyBase.Times == null)
            {
                throw new ArgumentException("Brak podstawowej serii czasu");
            }
            if (historyBase.Values == null)
            {
                throw new ArgumentException("Brak podstawowej serii kurs");
            }
            if (!CheckIfAggregationPossible(historyBase.IntervalData, outputIntervalData))
            {
                return false;
            }

            var size = historyBase.Size;
            // curIndex is the write position, the last bar produced, and iIndex the read position;
            // curIndex never passes iIndex, so writing bars in place never overwrites an unread
            // row.
            int curIndex = -1;
            int iIndex = 0;
            // DateTime starts at default(DateTime), so the first row passes the time check, and
            // the fresh window makes that row open bar 0.
            AggregatedValue aggregatedValue = new AggregatedValue();
            bool isDataAggregated = historyBase.IsAggregated;

            var aggregatorWindow = CreateAgregatorWindow(outputIntervalData);

            // Raw input has no bar series yet, so AddAggregatedSeriesIfNoExist runs before any row
            // is written.
            if (!isDataAggregated)
            {
                historyBase.AddAggregatedSeriesIfNoExist();
            }

            while (iIndex < size)
            {
                // Rows earlier than the last accepted time are skipped and leave no trace in the
                // output.
                if (historyBase.Times[iIndex] >= aggregatedValue.DateTime)
                {
                    aggregatedValue.DateTime = historyBase.Times[iIndex];

                    if (aggregatorWindow.IsTimeInCurrentWindow(aggregatedValue.DateTime))
                    {
                        aggregatedValue.SumRecord(historyBase, iIndex, isDataAggregated);
                    }
                    else
                    {
                        aggregatedValue.SetRecord(historyBase, iIndex, isDataAggregated);
                        curIndex++;
                    }

                    // Row curIndex is rewritten after every accepted row, so it always holds the
                    // bar built so far.
                    historyBase.UpdateValues(curIndex, aggregatedValue);
                }
                iIndex++;
            }

            // Turns the last write index into a count: five one-minute rows from 10:00 to 10:04
            // aggregated to five minutes make one bar, curIndex 0 and size 1, while an empty
            // history gives size 0.
            historyBase.Resize(++curIndex);

            return true;
        }

        private static AggregatorWindow CreateAgregatorWindow(IntervalData intervalData)
        {
            // Unknown intervals throw; the window constructors reject multiplicity 0 and values
            // above their per-interval limit.
            switch (intervalData.Interval)
            {
                case Enums.Interval.Tick: return new TickWindow(intervalData.Multiplicity);
                case Enums.Interval.Second: return new SecondWindow(intervalData.Multiplicity);
                case Enums.Interval.Minute: return new MinuteWindow(intervalData.Multiplicity);
                case Enums.Interval.Hour: return new HourWindow(intervalData.Multiplicity);
                case Enums.Interval.Day: return new DayWindow(intervalData.Multiplicity);
                case Enums.Interval.Week: return new WeekWindow(intervalData.Multiplicity);
                case Enums.Interval.Month: return new MonthWindow(intervalData.Multiplicity);
                case Enums.Interval.Year: return new YearWindow(intervalData.Multiplicity);
                default: throw new ArgumentException("Wyjątek AggrWindowsFactory! Nieznany interwał.");
            }
        }

        /// <summary>
        /// Compares Interval values as ordered, a smaller value counting as finer. Output finer
        /// than input is refused. Within one interval the output multiplicity must be a multiple of
        /// the input one, so Minute 5 to 15 passes and 5 to 12 fails. A coarser output interval
        /// passes with any multiplicity.
        /// </summary>
        public static bool CheckIfAggregationPossible(IntervalData inputIntervalData, IntervalData outputIntervalData)
        {
            if (!inputIntervalData.IsValid || !outputIntervalData.IsValid)
            {
                return false;
            }
            if (outputIntervalData.Interval < inputIntervalData.Interval)
            {
                return false;
            }
            if (outputIntervalData.Interval == inputIntervalData.Interval)
            {
                if (outputIntervalData.Multiplicity < inputIntervalData.Multiplicity)
                {
                    return false;
                }
                if (outputIntervalData.Multiplicity % inputIntervalData.Multiplicity > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the running bar to default values and forgets the current window and day, so the
        /// next record starts a new bar.
        /// </summary>
        public void ClearCurrentWindowAndDayNumber()
        {
            _aggregatedValue = new AggregatedValue();

            if (_aggregatorWindow != null)
            {
                _aggregatorWindow.ClearCurrentWindowAndDayNumber();
            }
        }

        /// <summary>
        /// Seeds the running bar from the last row of an aggregated Synchronization and moves the
        /// window to its LastTime, so a following record in the same window is merged rather than
        /// appended.
        /// </summary>
        public void UpdateCurrentWindowAndDayNumber(Synchronization aggregatedSynchronization)
        {
            _aggregatedValue.UpdateFromAggregatedHistory(aggregatedSynchronization);

            if (_aggregatorWindow != null)
            {
                _aggregatorWindow.UpdateCurrentWindowAndDayNumber(aggregatedSynchronization.LastTime);
            }
        }

        /// <summary>
        /// Same seeding from a ready AggregatedValue, using its DateTime to position the window.
        /// </summary>
        public void SetLastValue(AggregatedValue lastAggregatedValue)
        {
            _aggregatedValue = lastAggregatedValue;
            if (_aggregatorWindow != null)
            {
                _aggregatorWindow.UpdateCurrentWindowAndDayNumber(lastAggregatedValue.DateTime);
            }
        }
    }
}

/*
 * Parses intraday history sent as fixed-size binary records for a single day. Each record starts
 * with 6 ASCII digits HHMMSS, combined with _day to give the time. Then come 8-byte doubles: 6 for
 * bar intervals (open, value, max, min, volume, Lop) or 3 for Tick (value, volume, Lop). Bar
 * records not later than the last stored one are dropped. Tick records that share a time are kept
 * and pushed 1 ms apart with TimeHelper, and _peviousTimeBeforeShift tracks the unshifted time.
 */
using ElteVex;
using ElteVex.Containers;
using ElteVex.Interfaces;
using ElteVex.Provider;
using System;
using System.Globalization;
using System.Text;

namespace RSQLClient.DataReceivedObjects
{
    class HistoryDataIntra : HistoryDataBase, IComparable<HistoryDataIntra>
    {
        /// <summary>
        /// 6 time bytes + 3 doubles × 8 = 30.
        /// </summary>
        private const int _recorcTickHitorySize = 30;
        /// <summary>
        /// 6 time bytes + 6 doubles × 8 = 54.
        /// </summary>
        private const int _recorcHitorySize = 54;

        private DateTime _day;
        public DateTime Day
        {
            get { return _day; }
        }

        /// <summary>
        /// The unshifted time of the last stored tick while a run of shifted ticks is under way. It
        /// is null when the latest tick needed no shift.
        /// </summary>
        private DateTime? _peviousTimeBeforeShift = null;

        public HistoryDataIntra(RSQLClient.Enums.StaticaInterval staticaInterval, DateTime day, IDataReceiver receiver, Symbol symbol)
            : base(staticaInterval, symbol)
        {
            _day = day.Date;
            AddOrder(receiver);
        }

        /// <summary>
        /// Orders by day first, then by interval. Objects with the same day and interval compare as
        /// equal.
        /// </summary>
        public int CompareTo(HistoryDataIntra other)
        {
            if (_day < other._day)
            {
                return -1;
            }
            else if (_day > other._day)
            {
                return 1;
            }
            else
            {
                if (_staticaInterval < other._staticaInterval)
                {
                    return -1;
                }
                else if (_staticaInterval > other._staticaInterval)
                {
                    return 1;
                }
            }

            return 0;
        }

        public override string ToString()
        {
            return String.Format("Dzień: {0}, interwał: {1}", _day.ToString(DateTimeFormatInfo.InvariantInfo.ShortDatePattern, System.Globalization.CultureInfo.InvariantCulture), _staticaInterval);
        }

        internal override void PrepareHistoryObj(int recordCount, SeriesId[] seriesId)
        {
            base.PrepareHistoryObj(recordCount, seriesId);
            // Clears the shift tracking, so it does not carry into a new buffer.
            _peviousTimeBeforeShift = null;
        }

        internal override void ProcessHistoryData(byte[] data)
        {
            if (_history == null)
            {
                return;
            }

            int startIndex = 0;
            int recordSize;

            if (_staticaInterval != RSQLClient.Enums.StaticaInterval.Tick)
            {
                recordSize = _recorcHitorySize;
            }
            else
            {
                recordSize = _recorcTickHitorySize;
            }

            // Integer division, so trailing bytes that do not fill a whole record are ignored.
            int recordCount = data.Length / recordSize;

            StringBuilder time = new StringBuilder();

            while (recordCount > 0)
            {
                // Consumes the 6 time bytes. A skipped record then only has its doubles left to
                // pass over.
                CopyTime(data, ref startIndex, time);
                DateTime historyDate = ParseHistoryDateTime(_day, time);
                time.Clear();

                if (_history.Size > 0)
                {
                    DateTime lastDate = _history.LastTime; //Data ostatniego syngału historii
                    if (_staticaInterval == RSQLClient.Enums.StaticaInterval.Tick)
                    {
                        // During a run of shifts, the comparison uses the unshifted time, because
                        // lastDate has been pushed forward by milliseconds. Example: last
                        // 10:00:05, next tick 10:00:05 is stored as .001, and a third tick at
                        // 10:00:05 is still kept as .002 instead of dropped.
                        if (_peviousTimeBeforeShift != null)
                        {
                            if (historyDate < _peviousTimeBeforeShift.Value)
                            {
                                MoveBlockDataAndDecreaseRecordCount(ref startIndex);
                                recordCount--;
                                continue;
                            }
                        }
                        else if (historyDate < lastDate)
                        {
                            MoveBlockDataAndDecreaseRecordCount(ref startIndex);
                            recordCount--;
                            continue;
                        }

                        // After a shift, the earliest unshifted base is kept for the whole run.
                        // The first tick that is later than lastDate ends the run.
                        if (TimeHelper.ShiftTimeIfNeed(lastDate, ref historyDate))
                        {
                            if (_peviousTimeBeforeShift == null)
                            {
                                _peviousTimeBeforeShift = lastDate;
                            }
                        }
                        else
                        {
                            _peviousTimeBeforeShift = null;
                        }
                    }
                    else
                    {
                        // Bars never share a time, so an equal or earlier time is dropped.
                        if (historyDate <= lastDate)
                        {//Nowa data nie jest większa od ostatniej - zaniedbujemy
                            MoveBlockDataAndDecreaseRecordCount(ref startIndex);
                            recordCount--;
                            continue;
                        }
                    }
                }

                _history.AddTime(historyDate);

                if (_staticaInterval != RSQLClient.Enums.StaticaInterval.Tick)
                {
                    _history.AddOpen(ProcessDouble(data, ref startIndex));
                    _history.AddValue(ProcessDouble(data, ref startIndex));
                    _history.AddMax(ProcessDouble(data, ref startIndex));
                    _history.AddMin(ProcessDouble(data, ref startIndex));
                    _history.AddVolume(ProcessDouble(data, ref startIndex));
                    _history.AddLop(ProcessDouble(data, ref startIndex));
                }
                else
                {
                    _history.AddValue(ProcessDouble(data, ref startIndex));
                    _history.AddVolume(ProcessDouble(data, ref startIndex));
                    _history.AddLop(ProcessDouble(data, ref startIndex));
                }

                recordCount--;
            }
        }

        /// <summary>
        /// Reads a double in the machine's byte order and advances by 8.
        /// </summary>
        protected double ProcessDouble(byte[] data, ref int startIndex)
        {
            double value = BitConverter.ToDouble(data, startIndex);
            startIndex += 8;
            return value;
        }

        /// <summary>
        /// Copies exactly 6 bytes as chars into timeBuffer, which the caller clears after each
        /// record.
        /// </summary>
        protected void CopyTime(byte[] date, ref int startIndex, StringBuilder timeBuffer)
        {
            int end = startIndex + 6;
            while (startIndex < end)
            {
                timeBuffer.Append((char)date[startIndex]);
                startIndex += 1;
            }
        }

        protected void MoveBlockDataAndDecreaseRecordCount(ref int startIndex)
        {
            DecreaseRecordCount();
            MoveBlockData(ref startIndex);
        }

        private void MoveBlockData(ref int startIndex)
        {
            // Skips the record's doubles only. The time was already consumed by CopyTime.
            startIndex += 8 * _fieldCount;
        }

        private DateTime ParseHistoryDateTime(DateTime day, StringBuilder time)
        {
            int hour = StringBuilderParsers.ParseInt32(time, 0, 2);
            int min = StringBuilderParsers.ParseInt32(time, 2, 2);
            int sec = StringBuilderParsers.ParseInt32(time, 4, 2);
            // The date comes from _day, so every record in the block falls on that day.
            return new DateTime(day.Year, day.Month, day.Day, hour, min, sec);
        }

        protected override string PrepareHistoryPath()
        {
            // The cache file name is built from the day and the numeric value of the interval.
            return HistoryStorageHelper.GetFilenameForHistory(_day, (int)_staticaInterval);
        }
    }
}

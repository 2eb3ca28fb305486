/*
 * Keeps one chart's price data as index-aligned lists (time, packed time of day, close, open, min,
 * max, volume, LOP) and fills them from provider subscriptions: live records, whole-day
 * synchronizations and history chunks. For intervals longer than a single tick, an Aggregator
 * shares the same lists and folds records into bars in place. Pointers are computed over those
 * same lists. Each data change sets DataChanged until OnUsedData clears it. An instance is built
 * from SubscribeParams, or restored with Deserialize and given a receiver through
 * UpdateDataReceiver, then InitModel and SubscribeData start the flow. A synchronization triggers
 * SubscribeHistory, and each accepted history chunk requests the session before it, until a date,
 * day-count or record-count limit stops the chain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElteVex;
using ElteVex.Containers;
using ElteVex.EnumTools;
using ElteVex.Pointers;
using ElteVex.Provider;
using RSQLClient;
using Welralin.CommonUi.DataObjects;
using ElteVex.Provider.Aggregator;
using Sitana.Framework.Serialization;
using Sitana.Framework.Settings;
using Sitana.Framework.Xml;
using ElteVex.DataOperations;
using Symbol = ElteVex.Provider.Symbol;
using ElteVex.Interfaces;
using ElteVex.Tools;

namespace Welralin.CommonUi.Charts
{
    /// <summary>
    /// Rule for every method below: each non-null series list holds exactly one entry per entry of
    /// _timeSeries at the same index, and _timeSeries stays sorted ascending. The binary searches
    /// in RemoveData and PrepareInsertIndex depend on that order, and every insert or remove
    /// applies the same range to every list.
    /// </summary>
    public class ChartModel : IXSerializable
    {
        #region fields

        /// <summary>
        /// Tag names for the saved XNode. NameMaxRecordCount and NameSessionDate reuse field names
        /// as keys. Renaming any of these strings means saved charts no longer find their values
        /// and fall back to the Deserialize defaults.
        /// </summary>
        private const string NameTimeSeries = "TimeSeries";
        private const string NameTimeAsIntSeries = "TimeAsIntSeries";
        private const string NameValueSeries = "ValueSeries";
        private const string NameVolumeSeries = "VolumeSeries";
        private const string NameLopSeries = "LopSeries";
        private const string NameMinSeries = "MinSeries";
        private const string NameMaxSeries = "MaxSeries";
        private const string NameOpenSeries = "OpenSeries";
        private const string NameSymbol = "Symbol";
        private const string NameSubscribeDataTypeAndInterval = "SubscribeDataTypeAndInterval";
        private const string NameMaxRecordCount = "_maxRecordCount";
        private const string NameSessionDate = "_sessionDate";
        private const string NameDataOperations = "DataOperations";
        private const string NameVolumeSeriesShown = "VolumeSeriesShown";
        private const string NameLOPSeriesShown = "LOPSeriesShown";
        private const string NamePointers = "Pointers";
        private const string NamePointer = "Pointer";
        private const string NameDescription = "Description";

        /// <summary>
        /// PrepareInputSeriesForPointer gives each pointer references to the series lists below.
        /// Whenever a list is created or set to null, ReinitPointers must run so that pointers read
        /// the current objects.
        /// </summary>
        private readonly List<PointerBase> _pointers = new List<PointerBase>();

        /// <summary>
        /// Packed time of day (HHMMSS from TimeToInt) for each entry of _timeSeries. It is rebuilt
        /// in full by SynchronizeTime after bulk appends and aggregation, and kept up to date one
        /// entry at a time by AddData for live records.
        /// </summary>
        private List<int> _timeSeriesAsInt;
        private List<DateTime> _timeSeries;
        /// <summary>
        /// Close values. Open, min and max exist only while an aggregator is set up. Volume and LOP
        /// exist only when InitModel was asked for them, or when a saved model contained them.
        /// </summary>
        private List<double> _valueSeries;
        private List<double> _openSeries;
        private List<double> _minSeries;
        private List<double> _maxSeries;
        private List<double> _volumeSeries;
        private List<double> _lopSeries;

        /// <summary>
        /// Stays at int.MaxValue until SubscribeData or SubscribeEoDHistory sets the per-interval
        /// limit. CanAddData compares the record count against it.
        /// </summary>
        private int _maxRecordCount = int.MaxValue;

        private double? _reference;
        private Currency _currency;

        /// <summary>
        /// Built with references to the series lists, so aggregation writes straight into this
        /// model's data. A new one replaces it each time AddAggregationSeriesAndAggregator runs.
        /// </summary>
        private Aggregator _aggregator;
        private SubscribeParams _subscribeParams;
        /// <summary>
        /// Day of the session being shown. GetDateFrom uses it to work out the oldest date to keep.
        /// It is null before the first synchronization and after Unsubscribe.
        /// SubscribePreviousSession throws without it.
        /// </summary>
        private DateTime? _sessionDate;
        /// <summary>
        /// Date of the last record restored by Deserialize. SubscribePreviousSession stops asking
        /// for sessions earlier than this date. It is reset whenever the interval, session count or
        /// symbol changes, so backfilling can go further.
        /// </summary>
        private DateTime? _lastDateBeforeSubscription;
        /// <summary>
        /// When this is non-null, every history chunk passes through ApplyDataOperations before
        /// insertion. Its Version decides whether OnDataOperations reloads data.
        /// </summary>
        private DataOperations _dataOperations;
        private bool _dataChanged;

        private bool _volumeShown = true;
        private bool _LOPShown = true;

        /// <summary>
        /// Prevents a second call to Chart.SubScribeProviderStatus, or an unsubscribe without a
        /// prior subscribe.
        /// </summary>
        private bool _subscribeProviderStatus;
        #endregion

        #region intenral properties

        internal bool DataChanged
        {
            get { return _dataChanged; }
            private set { _dataChanged = value; }
        }
        /// <summary>
        /// These read _subscribeParams directly. On an instance made by the parameterless
        /// constructor, they need Deserialize to have run first.
        /// </summary>
        internal int CurrentSessionCount { get { return _subscribeParams.SubscribeDataTypeAndInterval.SessionCount; } }
        internal IntervalData CurrentInterval { get { return _subscribeParams.SubscribeDataTypeAndInterval.IntervalData; } }
        internal bool HasData { get { return ( _timeSeries != null ) && ( _timeSeries.Count > 0 ); } }
        /// <summary>
        /// Zero both before InitModel, when _timeSeries is null, and when the list is empty.
        /// </summary>
        internal int RecordCount { get { return _timeSeries?.Count ?? 0; } }

        internal double? Reference { get { return _reference; } }
        internal Currency Currency { get { return _currency; } }

        internal List<double> ValueSeries { get { return _valueSeries; } }
        internal List<double> OpenSeries { get { return _openSeries; } }
        internal List<double> MinSeries { get { return _minSeries; } }
        internal List<double> MaxSeries { get { return _maxSeries; } }
        internal List<double> VolumeSeries { get { return _volumeSeries; } }
        internal List<double> LopSeries { get { return _lopSeries; } }

        /// <summary>
        /// True only for intervals other than a single tick, since InitModel, ChangeInterval and
        /// Deserialize create the aggregator only in that case.
        /// </summary>
        internal bool HasAggregationSeries { get { return _aggregator != null; } }
        internal bool HasVolume { get { return _volumeSeries != null; } }
        internal bool HasLop { get { return _lopSeries != null; } }
        internal bool CanSubscribe { get { return _subscribeParams.CanSubscribe(); } }
        internal bool HasPointerWithOwnView { get {return _pointers.Exists( pointerBase => pointerBase.HasOwnView );}}
        internal Symbol Symbol { get { return _subscribeParams?.Symbol; } }

        #endregion

        #region private methods

        /// <summary>
        /// Returns 0 for a missing series. It is called only after RecordCount &gt; 0 has been
        /// checked, so Last works on the OHLC lists that CreateSeries sized to match.
        /// </summary>
        private static double GetLastOrDefault(List<double> series)
        {
            if (series == null)
            {
                return 0;
            }
            return series.Last();
        }

        /// <summary>
        /// Removes the records dated from startDay.Date up to, but not including, endDay.Date, and
        /// returns the first removed index, or -1 when nothing fell in range. For example, with
        /// times Mon 10:00, Tue 09:00, Tue 15:00, Wed 09:00 and a range of Tue to Wed: searching
        /// Tue 00:00 gives ~1, so the start is 1. Searching Wed 00:00 from index 1 gives ~3, so the
        /// end is 3. Two records are removed and the method returns 1.
        /// </summary>
        private int RemoveData(DateTime startDay, DateTime endDay) 
        {
            var count = _timeSeries.Count;
            if (count == 0)
            {
                return -1;
            }
            var startSearchPos = _timeSeries.BinarySearch(startDay.Date);
            if (startSearchPos < 0)
            {
                // When there is no exact midnight match, the complement is the first record on or
                // after startDay. If that index equals count, every record is older and there is
                // nothing to remove.
                startSearchPos = ~startSearchPos;
                if (startSearchPos == count)
                {
                    return -1;
                }
            }
            var endSearchPos = -1;
            // The search starts at startSearchPos, so the end can never come before the start. A
            // null comparer means the default DateTime ordering.
            endSearchPos = _timeSeries.BinarySearch(startSearchPos, count - startSearchPos, endDay.Date, null);
            if (endSearchPos < 0)
            {
                endSearchPos = ~endSearchPos;
            }
            if (endSearchPos <= startSearchPos)
            {
                return -1;
            }
            var numberToRemove = endSearchPos - startSearchPos;
            RemoveData(startSearchPos, numberToRemove);
            return startSearchPos;
        }

        /// <summary>
        /// Drops every record dated before endDay.Date and returns 0, or -1 if none was older. For
        /// example, with Mon 10:00 and Tue 09:00 and an endDay on Tue, the search for Tue 00:00
        /// gives ~1, so only the Monday record goes. A record stamped exactly at midnight of endDay
        /// is found exactly and is kept.
        /// </summary>
        private int RemoveData( DateTime endDay )
        {
            if (_timeSeries.Count == 0)
            {
                return -1;
            }

            var endSearchPos = _timeSeries.BinarySearch(endDay.Date);

            if (endSearchPos < 0)
            {
                endSearchPos = ~endSearchPos;

                if (endSearchPos == 0)
                {
                    return -1;
                }
            }

            RemoveData(0, endSearchPos);
            return 0;
        }

        /// <summary>
        /// Applies the same range to every list to keep them aligned. The time, packed-time and
        /// close lists must exist. Each optional list is trimmed only when present.
        /// </summary>
        private void RemoveData(int startIndex, int elementCount)
        {
            _timeSeries.RemoveRange(startIndex, elementCount);
            _timeSeriesAsInt.RemoveRange(startIndex, elementCount);
            _valueSeries.RemoveRange(startIndex, elementCount);

            if (_minSeries != null)
            {
                _minSeries.RemoveRange(startIndex, elementCount);
            }
            if (_maxSeries != null)
            {
                _maxSeries.RemoveRange(startIndex, elementCount);
            }
            if (_openSeries != null)
            {
                _openSeries.RemoveRange(startIndex, elementCount);
            }
            if (_lopSeries != null)
            {
                _lopSeries.RemoveRange(startIndex, elementCount);
            }
            if (_volumeSeries != null)
            {
                _volumeSeries.RemoveRange(startIndex, elementCount);
            }
        }

        /// <summary>
        /// Recomputes every packed time from _timeSeries, which takes time in proportion to the
        /// record count. It is needed after operations that change _timeSeries without touching
        /// _timeSeriesAsInt, such as AddRange or aggregation.
        /// </summary>
        private void SynchronizeTime()
        {
            _timeSeriesAsInt.Clear();
            for (var i = 0; i < _timeSeries.Count; i++)
            {
                _timeSeriesAsInt.Add(TimeToInt(_timeSeries[i]));
            }
        }

        /// <summary>
        /// Appends the day to the end, so it relies on the caller having already removed that day
        /// and on the day being later than any stored record. An optional column is appended only
        /// when both the model list and the synchronization data exist.
        /// </summary>
        private void AddSynchronizationToSeries(Synchronization synchronization)
        {
            _timeSeries.AddRange(synchronization.Times);
            SynchronizeTime();
            _valueSeries.AddRange(synchronization.Values);
            if ((_minSeries != null) && (synchronization.Mins != null))
            {
                _minSeries.AddRange(synchronization.Mins);
            }
            if ((_maxSeries != null) && (synchronization.Maxs != null))
            {
                _maxSeries.AddRange(synchronization.Maxs);
            }
            if ((_openSeries != null) && (synchronization.Opens != null))
            {
                _openSeries.AddRange(synchronization.Opens);
            }
            if ((_volumeSeries != null) && (synchronization.Volumes != null))
            {
                _volumeSeries.AddRange(synchronization.Volumes);
            }

            if ((_lopSeries != null) && (synchronization.Lops != null))
            {
                _lopSeries.AddRange(synchronization.Lops);
            }
        }

        /// <summary>
        /// Chooses where a history chunk goes. If RemoveData cleared an overlapping range, the
        /// chunk takes that range's start. Otherwise it goes at the end when all data is older, at
        /// 0 when all data is newer, and in between at the first record on or after DateFrom's
        /// midnight. For example, with data for Mon and Thu and a chunk for Tue, the search for Tue
        /// 00:00 gives ~1, so the chunk is inserted at 1.
        /// </summary>
        private int PrepareInsertIndex(History history, int indexFirstRemovedRecord)
        {
            if (indexFirstRemovedRecord < 0)
            {
                if (_timeSeries.Count == 0)
                {
                    return 0;
                }

                if (_timeSeries.Last() < history.DateFrom)
                {
                    return _timeSeries.Count;
                }

                if (history.DateTo < _timeSeries.First())
                {
                    return 0;
                }

                var insertedIndex = _timeSeries.BinarySearch(history.DateFrom.Date);

                if (insertedIndex < 0)
                {
                    if (~insertedIndex == _timeSeries.Count)
                    {
                        insertedIndex = _timeSeries.Count;
                    }
                    else
                    {
                        insertedIndex = ~insertedIndex;
                    }
                }

                return insertedIndex;
            }
            return indexFirstRemovedRecord;
        }

        /// <summary>
        /// Inserts the chunk as one block at the same index in every list. Packed times are
        /// computed only for the new entries, so a full SynchronizeTime is not needed.
        /// </summary>
        private void InsertHistory(History history, int insertedIndex)
        {
            _timeSeries.InsertRange(insertedIndex, history.Times);
            _timeSeriesAsInt.InsertRange(insertedIndex, history.Times.Select(time => TimeToInt(time)));
            _valueSeries.InsertRange(insertedIndex, history.Values);

            if ((_minSeries != null) && (history.Mins != null))
            {
                _minSeries.InsertRange(insertedIndex, history.Mins);
            }
            if ((_maxSeries != null) && (history.Maxs != null))
            {
                _maxSeries.InsertRange(insertedIndex, history.Maxs);
            }
            if ((_openSeries != null) && (history.Opens != null))
            {
                _openSeries.InsertRange(insertedIndex, history.Opens);
            }
            if ((_lopSeries != null) && (history.Lops != null))
            {
                _lopSeries.InsertRange(insertedIndex, history.Lops);
            }
            if ((_volumeSeries != null) && (history.Volumes != null))
            {
                _volumeSeries.InsertRange(insertedIndex, history.Volumes);
            }
        }

        /// <summary>
        /// Packs the time of day into a decimal HHMMSS number and ignores the date and fractions of
        /// a second. For example, 14:05:09 gives 9 + 5*100 + 14*10000 = 140509.
        /// </summary>
        private int TimeToInt(DateTime time)
        {
            return (time.Second + time.Minute * 100 + time.Hour * 10000);
        }

        /// <summary>
        /// The consumer calls this after it has used the current data, so the next change can raise
        /// DataChanged again.
        /// </summary>
        public void OnUsedData()
        {
            DataChanged = false;
        }

        /// <summary>
        /// Switches the interval. If the old interval can be aggregated into the new one, stored
        /// data is re-aggregated and then trimmed or extended to the new start date. Otherwise
        /// everything is cleared and subscribed again. Both paths apply the settings' default
        /// session count for the new interval. Pointers are then re-initialised and fully
        /// recalculated.
        /// </summary>
        internal void ChangeInterval( IntervalData newIntervalData )
        {
            // Lifts the restored-data limit, so history for the new interval can be fetched past
            // it.
            _lastDateBeforeSubscription = null;
            if (_subscribeParams.SubscribeDataTypeAndInterval.IntervalData.Equals(newIntervalData))
            {
                return;
            }
            var defaultSessionCount = SingletonSettings<ChartSettings>.Instance.GetDefaultSessionCountForSymbol(newIntervalData);

            if (Aggregator.CheckIfAggregationPossible(_subscribeParams.SubscribeDataTypeAndInterval.IntervalData, newIntervalData))
            {
                // The clone keeps the old interval, which AggregateAllData needs as its source
                // after the shared params have been changed.
                var currentSubscribeData = _subscribeParams.SubscribeDataTypeAndInterval.Clone();
                _subscribeParams.SubscribeDataTypeAndInterval.IntervalData = newIntervalData;
                _subscribeParams.SubscribeDataTypeAndInterval.SessionCount = defaultSessionCount;

                // Must run before AggregateAllData. It creates the open, min and max lists sized
                // to the current data, and an aggregator whose output interval is the new one.
                AddAggregationSeriesAndAggregator();

                AggregateAllData(currentSubscribeData.IntervalData);

                if (_timeSeries != null)
                {
                    if (_timeSeries.Count > 0)
                    {
                        var startDataTime = _timeSeries.First().Date;
                        var minStartDate = startDataTime;
                        // GetDateFrom's out value replaces the initial minStartDate. Reading
                        // _sessionDate.Value needs a session date to have been received.
                        _subscribeParams.SubscribeDataTypeAndInterval.GetDateFrom(_sessionDate.Value, out minStartDate);
                        if (startDataTime < minStartDate)
                        {
                            // Data reaches further back than the new session count needs, so the
                            // surplus days are dropped.
                            RemoveData(startDataTime, minStartDate);
                        }
                        else if (startDataTime > minStartDate)
                        {
                            // Data starts later than the new session count needs, so earlier
                            // sessions are requested before the first stored day.
                            SubscribeHistory(startDataTime);
                        }
                    }
                    else
                    {
                        SubscribeData();
                    }
                }
            }
            else
            {
                _subscribeParams.SubscribeDataTypeAndInterval.IntervalData = newIntervalData;
                _subscribeParams.SubscribeDataTypeAndInterval.SessionCount = defaultSessionCount;

                // Data can't be converted to this interval, so it is discarded. A single-tick
                // interval then works without any OHLC lists or aggregator.
                ClearAllSeries();
                if (_subscribeParams.SubscribeDataTypeAndInterval.IsSingleTickInterval())
                {
                    RemoveAggregationSeriesAndAggregator();
                }
                else
                {
                    AddAggregationSeriesAndAggregator();
                }
                SubscribeData();
            }
            // Re-initialising comes first because the OHLC lists may have been created or set to
            // null, and pointers must see the current lists before the full recalculation.
            ReinitPointers();
            RecalculatePointer(false);
            DataChanged = true;
        }

        /// <summary>
        /// CreateSeries reuses any existing list object, so references held elsewhere stay valid. A
        /// fresh aggregator is bound to the current lists and the current output interval.
        /// </summary>
        private void AddAggregationSeriesAndAggregator()
        {
            CreateSeries(ref _openSeries);
            CreateSeries(ref _minSeries);
            CreateSeries(ref _maxSeries);

            _aggregator = new Aggregator(new AggregatorParams()
            {
                Values = _valueSeries,
                Opens = _openSeries,
                Mins = _minSeries,
                Maxs = _maxSeries,
                Volumes = _volumeSeries,
                Lops = _lopSeries,
                Times = _timeSeries,
                OutputIntervalData = _subscribeParams.SubscribeDataTypeAndInterval.IntervalData
            });
            // Hands the aggregator the last stored record as its starting state. With no records,
            // nothing is given.
            if (RecordCount > 0)
            {
                var lastRecordValue = new AggregatedValue()
                {
                    DateTime = _timeSeries.Last(),
                    Value = _valueSeries.Last(),
                    Open = GetLastOrDefault(_openSeries),
                    Max = GetLastOrDefault(_maxSeries),
                    Min = GetLastOrDefault(_minSeries),
                    Volume = GetLastOrDefault(_volumeSeries),
                    Lop = GetLastOrDefault(_lopSeries)
                };
                _aggregator.SetLastValue(lastRecordValue);
            }
        }

        /// <summary>
        /// Creates the list when it is null, then resizes it to the current record count, or to 0
        /// before _timeSeries exists, so it lines up with the time list.
        /// </summary>
        private void CreateSeries(ref List<double> series)
        {
            if (series == null)
            {
                series = new List<double>();
            }

            if (_timeSeries != null)
            {
                series.Resize(_timeSeries.Count);
            }
            else
            {
                series.Resize(0);
            }
        }

        /// <summary>
        /// Once these are null, PrepareInputSeriesForPointer falls back to the close list for open,
        /// min and max.
        /// </summary>
        private void RemoveAggregationSeriesAndAggregator()
        {
            _openSeries = _minSeries = _maxSeries = null;
            _aggregator = null;
        }

        /// <summary>
        /// Empties the lists but keeps the same objects, so the aggregator and pointers stay
        /// attached to them. It also drops the reference value and marks the data changed.
        /// </summary>
        internal void ClearAllSeries()
        {
            ClearSeries(_valueSeries);
            ClearSeries(_openSeries);
            ClearSeries(_minSeries);
            ClearSeries(_maxSeries);
            ClearSeries(_volumeSeries);
            ClearSeries(_lopSeries);
            ClearSeries(_timeSeries);
            ClearSeries(_timeSeriesAsInt);
            _reference = null;
            DataChanged = true;
        }

        private void ClearSeries<T>(List<T> series)
        {
            if (series != null)
            {
                series.Clear();
            }
        }

        /// <summary>
        /// Changes how many sessions are shown. The new count is stored only when a session date
        /// exists. Data changes only if the computed start date moves: a larger count fetches
        /// earlier history, and a smaller count trims records before the new start.
        /// </summary>
        internal void ChangeSessionCount( int newSessionCount )
        {
            _lastDateBeforeSubscription = null;
            if (_subscribeParams.SubscribeDataTypeAndInterval.SessionCount == newSessionCount)
            {
                return;
            }
            if (!_sessionDate.HasValue)
            {
                return;
            }
            var currentSubscribeData = _subscribeParams.SubscribeDataTypeAndInterval.Clone();
            // Stored before the GetDateFrom checks, so the new count is kept even when either
            // computation fails or the start date does not move.
            _subscribeParams.SubscribeDataTypeAndInterval.SessionCount = newSessionCount;
            DateTime currentDateFrom;
            DateTime newDateFrom;
            if (!currentSubscribeData.GetDateFrom(_sessionDate.Value, out currentDateFrom)
                || !_subscribeParams.SubscribeDataTypeAndInterval.GetDateFrom(_sessionDate.Value, out newDateFrom))
            {
                return;
            }

            if (currentDateFrom == newDateFrom)
            {
                return;
            }

            DataChanged = true;
            if (currentSubscribeData.SessionCount < newSessionCount)
            {
                if ((_timeSeries != null) && (_timeSeries.Count > 0))
                {
                    var startDataTime = _timeSeries.First().Date;
                    SubscribeHistory( startDataTime );
                }
                else
                {
                    SubscribeData();
                }
            }
            else if (currentSubscribeData.SessionCount > newSessionCount)
            {
                // RemoveData(DateTime) drops everything dated before newDateFrom, which is exactly
                // the sessions no longer covered.
                RemoveData(newDateFrom);
            }
            RecalculatePointer(false);
        }

        /// <summary>
        /// True when empty or below the limit. For example, with a limit of 500, 499 records allow
        /// more and 500 do not. After a restore with no saved limit, where the limit is 0, only an
        /// empty model accepts data.
        /// </summary>
        private bool CanAddData()
        {
            if ((_timeSeries.Count == 0) || (_timeSeries.Count < _maxRecordCount))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// DataChanged is raised only when a non-null reference differs from the stored one.
        /// Setting null clears the value without raising the flag. For example, a stored 10 with a
        /// new 10 raises nothing, and a stored 10 with a new 12 raises the flag.
        /// </summary>
        internal void SetReference(double? reference)
        {
            var changedValue = false;
            if (reference != null)
            {
                changedValue = !_reference.HasValue || (!(reference == _reference));
            }
            _reference = reference;

            if (changedValue)
            {
                DataChanged = true;
            }
        }

        internal void SetCurrency(Currency currency)
        {
            _currency = currency;
        }

        /// <summary>
        /// These index accessors throw ArgumentOutOfRangeException outside 0..RecordCount-1.
        /// </summary>
        internal int TimeAsInt( int index )
        {
            return _timeSeriesAsInt[index];
        }

        internal DateTime Time(int index)
        {
            return _timeSeries[index];
        }

        internal double Close(int index)
        {
            return _valueSeries[index];
        }

        /// <summary>
        /// The ref parameter is only read. Records older than the new session's start date are
        /// dropped. The restored-data limit is cleared if it falls before that start, because older
        /// history no longer applies.
        /// </summary>
        internal void OnSessionChanged(ref DateTime sessionDate)
        {
            _sessionDate = sessionDate;
            DataChanged = true;
            var minDate = new DateTime();
            if ((RecordCount > 0) && _subscribeParams.SubscribeDataTypeAndInterval.GetDateFrom(_sessionDate.Value, out minDate))
            {
                RemoveData(minDate);
                if (_lastDateBeforeSubscription.HasValue && (_lastDateBeforeSubscription.Value < minDate))
                {
                    _lastDateBeforeSubscription = null;
                }
            }
        }

        /// <summary>
        /// Captures only interval, session count and pointer descriptions, not the data.
        /// </summary>
        internal ChartTemplate CreateCurrentChartTemplate()
        {
            return new ChartTemplate()
            {
                IntervalData = _subscribeParams.SubscribeDataTypeAndInterval.IntervalData,
                SessionCount = _subscribeParams.SubscribeDataTypeAndInterval.SessionCount,
                Pointers = _pointers.Select(pointer => pointer.Description).ToList()
            };
        }

        /// <summary>
        /// Only the interval and session count of the new params are applied. When the interval
        /// differs, ChangeInterval sets the default session count for it, so the passed session
        /// count is not used.
        /// </summary>
        internal void UpgradeSubscribeParams(SubscribeParams subscribeParams)
        {
            if (subscribeParams.SubscribeDataTypeAndInterval.IntervalData == _subscribeParams.SubscribeDataTypeAndInterval.IntervalData)
            {
                ChangeSessionCount(subscribeParams.SubscribeDataTypeAndInterval.SessionCount);
            }
            else
            {
                ChangeInterval(subscribeParams.SubscribeDataTypeAndInterval.IntervalData);
            }
        }

        /// <summary>
        /// Takes the interval the data is currently in as its source. Aggregation rewrites
        /// _timeSeries, so the packed times are rebuilt afterwards. Without an aggregator it does
        /// nothing.
        /// </summary>
        private void AggregateAllData(IntervalData intervalData)
        {
            if (_aggregator != null)
            {
                _aggregator.AggregateAll(intervalData);
                SynchronizeTime();
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Used for deserialization. _subscribeParams stays null until Deserialize assigns it.
        /// </summary>
        public ChartModel()
        {
        }

        internal ChartModel(SubscribeParams subscribeParams)
        {
            if (subscribeParams == null)
            {
                throw new ArgumentNullException("subscribeParams");
            }
            _subscribeParams = subscribeParams;
        }

        /// <summary>
        /// True only if the time lists exist and the presence of the close, volume and LOP lists
        /// matches the requested IDs exactly. For example, asking for just the value series while a
        /// volume list exists returns false.
        /// </summary>
        public bool ModelHasSeries(SeriesId[] series)
        {
            if ((_timeSeries == null) || (_timeSeriesAsInt == null))
            {
                return false;
            }
            if (series.Contains(SeriesId.ValueSeriesId) != (_valueSeries != null))
            {
                return false;
            }
            if ( series.Contains(SeriesId.VolumeSeriesId) != (_volumeSeries != null))
            {
                return false;
            }
            if (series.Contains(SeriesId.LopSeriesId) != (_lopSeries != null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts fresh time lists, sets all other series to null, then creates only the requested
        /// ones. Any other ID throws InvalidOperationException. The volume and LOP visibility flags
        /// are switched off when their series is missing but are never switched back on here.
        /// </summary>
        public void InitModel(SeriesId[] series)
        {
            _timeSeriesAsInt = new List<int>();
            _timeSeries = new List<DateTime>();
            _lastDateBeforeSubscription = null;
            _openSeries = _valueSeries = _minSeries = _maxSeries = _volumeSeries = _lopSeries = null;

            foreach (var t in series)
            {
                switch (t)
                {
                    case SeriesId.ValueSeriesId:
                        _valueSeries = new List<double>();
                        break;
                    case SeriesId.VolumeSeriesId:
                        _volumeSeries = new List<double>();
                        break;
                    case SeriesId.LopSeriesId:
                        _lopSeries = new List<double>();
                        break;
                    default:
                        throw new InvalidOperationException("Nieprzewidziany typ serii");
                }
            }

            if (_volumeSeries == null)
            {
                _volumeShown = false;
            }
            if (_lopSeries == null)
            {
                _LOPShown = false;
            }
            // Sets up the OHLC lists and aggregator to match the interval, then re-initialises
            // existing pointers against the new lists.
            if (_subscribeParams.SubscribeDataTypeAndInterval.IsSingleTickInterval())
            {
                RemoveAggregationSeriesAndAggregator();
            }
            else
            {
                AddAggregationSeriesAndAggregator();
            }
            ReinitPointers();
        }

        /// <summary>
        /// If the new symbol is the same instrument according to isEqualsSymbol, only the object is
        /// replaced and false is returned, keeping data. Otherwise data is cleared, a new
        /// subscription starts, and true is returned.
        /// </summary>
        public bool UpdateSymbol(Symbol symbol)
        {
            if ((_subscribeParams.Symbol != null) && (_subscribeParams.Symbol.isEqualsSymbol(symbol)))
            {
                _subscribeParams.Symbol = symbol;
                return false;
            }
            _subscribeParams.Symbol = symbol;
            ClearAllSeries();
            SubscribeData();
            return true;
        }

          
        /// <summary>
        /// Does nothing when CanSubscribe is false. It sets the record limit for the interval and
        /// sends the last-session subscription to the symbol's provider synchronously before
        /// registering for provider status.
        /// </summary>
        public void SubscribeData()
        {
            if (!_subscribeParams.CanSubscribe())
            {
                return;
            }
            _maxRecordCount = _subscribeParams.SubscribeDataTypeAndInterval.IntervalData.GetMaxRecordsCountForInterval();
            var subscribtion = _subscribeParams.CreateLastSessionSubscription();
            if (subscribtion != null)
            {
                ProvidersManager.Instance.Get(subscribtion.Symbol.ProviderCode).SubscribeSymbol(subscribtion);
                SubscribeProviderStatus();
            }
        }

        /// <summary>
        /// Intervals with an enum value below EndOfDay backfill one earlier session at a time
        /// before currentDay. EndOfDay and longer intervals ask for end-of-day history instead.
        /// </summary>
        private void SubscribeHistory(DateTime currentDay)
        {
            if ((int) _subscribeParams.SubscribeDataTypeAndInterval.IntervalData.Interval < (int) IntervalType.EndOfDay)
            {
                SubscribePreviousSession(currentDay);
            }
            else
            {
                SubscribeEoDHistory();
            }
        }

        /// <summary>
        /// The provider call runs on a task that is not awaited, so this returns before the request
        /// is made.
        /// </summary>
        private void SubscribeEoDHistory()
        {
            if (!_subscribeParams.CanSubscribe())
            {
                return;
            }

            _maxRecordCount = _subscribeParams.SubscribeDataTypeAndInterval.IntervalData.GetMaxRecordsCountForInterval();
            var eodSubscribtion = _subscribeParams.CreateEodSubscribtion();
            if (eodSubscribtion != null)
            {
                var task = System.Threading.Tasks.Task.Factory.StartNew(() => ProvidersManager.Instance.Get(eodSubscribtion.Symbol.ProviderCode).SubscribeSymbol(eodSubscribtion));
            }
        }

        /// <summary>
        /// Asks for the session before currentDate unless a guard stops the backfill. Guards: a
        /// missing session date throws. The day before currentDate must not be older than today
        /// minus the interval's maximum day count. currentDate must still be after the start date
        /// the session count needs. The day must not predate restored data, and the record limit
        /// must not be reached. For example, with a maximum of 30 days and currentDate 40 days ago,
        /// maxDate is 41 days back and nothing is requested.
        /// </summary>
        private void SubscribePreviousSession(DateTime currentDate)
        {
            if (!_sessionDate.HasValue)
            {
                throw new InvalidOperationException("Nie ustalono daty sesji");
            }
            if (!_subscribeParams.CanSubscribe())
            {
                return;
            }
            var maxDayCount = _subscribeParams.SubscribeDataTypeAndInterval.IntervalData.GetMaxDayCountForInterval();
            var minDate = DateTime.Today.AddDays(-maxDayCount);
            var maxDate = currentDate.AddDays(-1).Date;

            if (maxDate < minDate)
            {
                return;
            }
            var dayStart = new DateTime();

            if (!(_subscribeParams.SubscribeDataTypeAndInterval.GetDateFrom(_sessionDate.Value, out dayStart) && currentDate > dayStart))
            {
                return;
            }

            if (_lastDateBeforeSubscription.HasValue)
            {
                if (maxDate < _lastDateBeforeSubscription)
                {
                    return;
                }
            }

            if (!CanAddData())
            {
                return;
            }

            var subscribtion = _subscribeParams.CreatePreviousSessionSubscription(currentDate);
            // Runs on an unawaited task, like the end-of-day request.
            System.Threading.Tasks.Task.Factory.StartNew(() => ProvidersManager.Instance.Get(subscribtion.Symbol.ProviderCode).SubscribeSymbol(subscribtion));


        }

        /// <summary>
        /// Clears the session date first. It then stops the subscription using the current symbol's
        /// provider, so it must run before the symbol is replaced.
        /// </summary>
        internal void Unsubscribe()
        {
            _sessionDate = null;
            if (_subscribeParams != null)
            {
                ProvidersManager.Instance.Get(_subscribeParams.Symbol.ProviderCode).StopSubscribeSymbol(_subscribeParams.CreteUnsubscribe());
                UnsubscribeProviderStatus();
            }
        }

        /// <summary>
        /// Applies only to RsqlProvider symbols whose data receiver is a Chart. For any other
        /// receiver the flag stays false.
        /// </summary>
        internal void SubscribeProviderStatus()
        {
            if (!_subscribeProviderStatus && _subscribeParams.Symbol.ProviderCode == AvailableProviders.ProviderCode.RsqlProvider)
            {
                var chart = _subscribeParams.DataReceiver as Chart;
                if (chart != null)
                {
                    chart.SubScribeProviderStatus();
                    _subscribeProviderStatus = true;
                }
            }
        }
        internal void UnsubscribeProviderStatus()
        {
            if (_subscribeProviderStatus && _subscribeParams.Symbol.ProviderCode == AvailableProviders.ProviderCode.RsqlProvider)
            {
                var chart = _subscribeParams.DataReceiver as Chart;
                if (chart != null)
                {
                    chart.UnsubScribeProviderStatus();
                    _subscribeProviderStatus = false;
                }
            }
        }

        /// <summary>
        /// Handles one live record. A record older than the last stored time is ignored, while an
        /// equal time is accepted. With single-tick intervals it is appended, and LOP and volume
        /// are appended only when the record carries them. Otherwise the aggregator adds a bar or
        /// updates the last one. Comparing list lengths shows which happened, so the packed time is
        /// either appended or overwritten. Pointers then update only their last value. Exceptions
        /// are caught and not rethrown.
        /// </summary>
        internal void AddData(ref ElteVex.Containers.Record record)
        {
            try
            {
                if (_timeSeries.Count > 0)
                {
                    var timeTo = _timeSeries.Last();
                    if (timeTo > record.Time)
                    {
                        return;
                    }
                }

                DataChanged = true;

                if (_subscribeParams.SubscribeDataTypeAndInterval.IsSingleTickInterval())
                {
                    _timeSeriesAsInt.Add(TimeToInt(record.Time.Value));
                    _timeSeries.Add(record.Time.Value);
                    _valueSeries.Add(record.Value.Value);
                    if (_lopSeries != null)
                    {
                        if (record.Lop.HasValue)
                        {
                            _lopSeries.Add(record.Lop.Value);
                        }
                    }
                    if (_volumeSeries != null)
                    {
                        if (record.Volume.HasValue)
                        {
                            _volumeSeries.Add(record.Volume.Value);
                        }
                    }
                }
                else
                {
                    _aggregator.AggregateRecord(record);
                    if (_timeSeries.Count > _timeSeriesAsInt.Count)
                    {
                        _timeSeriesAsInt.Add(TimeToInt(_timeSeries.Last()));
                    }
                    else
                    {
                        _timeSeriesAsInt[_timeSeriesAsInt.Count - 1] = TimeToInt(_timeSeries.Last());
                    }
                }
                RecalculatePointer(true);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Replaces a whole day. Existing records of that day are removed, the day's data,
        /// aggregated to the interval if needed, is appended at the end, the session date becomes
        /// that day, and backfilling of earlier sessions starts from it. Exceptions are caught and
        /// not rethrown.
        /// </summary>
        internal void AddData(Synchronization synchronization)
        {
            try
            {
                DataChanged = true;
                RemoveData(synchronization.Day, synchronization.Day.AddDays(1));

                if (synchronization.Size > 0)
                {
                    if (_subscribeParams.SubscribeDataTypeAndInterval.IsSingleTickInterval())
                    {
                        AddSynchronizationToSeries(synchronization);
                    }
                    else
                    {
                        Aggregator.AggregateData(synchronization, _subscribeParams.SubscribeDataTypeAndInterval.IntervalData);
                        // Size is read again because the static aggregation has just rewritten the
                        // synchronization's contents. This chooses whether the aggregator's
                        // current window is updated from the new data or cleared.
                        if (synchronization.Size > 0)
                        {
                            _aggregator.UpdateCurrentWindowAndDayNumber(synchronization);

                        }
                        else
                        {
                            _aggregator.ClearCurrentWindowAndDayNumber();
                        }

                        AddSynchronizationToSeries(synchronization);
                    }
                    
                    RecalculatePointer(false);
                }

                _sessionDate = synchronization.Day;

                SubscribeHistory(synchronization.Day);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Merges a history chunk and returns true when it was taken. It needs a session date,
        /// since the exception from Value is caught and turned into false, and room under the
        /// record limit. Any configured data operations are applied to the chunk first.
        /// </summary>
        internal bool AddData(History history)
        {
            try
            {
                if (!CanAddData())
                {
                    return false;
                }
                var minDate = new DateTime();
                var state = _subscribeParams.SubscribeDataTypeAndInterval.GetDateFrom(_sessionDate.Value, out minDate);
                if (!state)
                {
                    return false;
                }
                DataChanged = true;
                if (_dataOperations != null)
                {
                    history.ApplyDataOperations(_dataOperations);
                }
                
                if ((int)_subscribeParams.SubscribeDataTypeAndInterval.IntervalData.Interval < (int)IntervalType.EndOfDay)
                {
                    // Intraday: a chunk older than the start date the session count needs is
                    // rejected. Otherwise the days it covers are removed, the aggregated chunk is
                    // inserted in date order, and backfilling continues from the chunk's first
                    // day.
                    if (history.DateFrom < minDate)
                    {
                        return false;
                    }
                    // The end bound is the day after DateTo, so records on DateTo itself are also
                    // replaced.
                    var indexFirstRemovedRecord = RemoveData(history.DateFrom, history.DateTo.AddDays(1));
                    if (history.Size > 0)
                    {
                        var insertIndex = PrepareInsertIndex(history, indexFirstRemovedRecord);
                        Aggregator.AggregateData(history, _subscribeParams.SubscribeDataTypeAndInterval.IntervalData);
                        InsertHistory(history, insertIndex);
                    }
                    RecalculatePointer(false);
                    SubscribeHistory(history.DateFrom);
                }
                else
                {
                    // End of day or longer: everything before the session date is dropped. The
                    // part of the chunk between minDate and the session date is put at the front,
                    // then all data is re-aggregated into the current interval.
                    RemoveData(_sessionDate.Value);
                    History subHistory;
                    if (!history.GetSubHistory(minDate, _sessionDate.Value, out subHistory))
                    {
                        return false;
                    }
                    if (subHistory.Size > 0)
                    {
                        InsertHistory(subHistory, 0);
                        AggregateAllData(_subscribeParams.SubscribeDataTypeAndInterval.IntervalData);
                    }
                    RecalculatePointer(false);
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Reacts only to the first operations object or a new Version. Data from the cut-off day
        /// onward is dropped and requested again so that it passes through the operations. For
        /// example, with MaxDate D, records before D+1 go and SubscribeHistory(D+1) asks for D
        /// first.
        /// </summary>
        internal void OnDataOperations(DataOperations dataOperations)
        {
            if ((_dataOperations == null) || (_dataOperations.Version != dataOperations.Version))
            {
                DataChanged = true;
                _dataOperations = dataOperations;
                if (_dataOperations.MaxDate != null)
                {
                    var date = _dataOperations.MaxDate.Value.AddDays(1);
                    RemoveData(date);
                    SubscribeHistory(date);
                }
                else if (_sessionDate != null)
                {
                    RemoveData(_sessionDate.Value);
                    SubscribeHistory(_sessionDate.Value);
                }
            }
        }

        /// <summary>
        /// Returns false for the symbol already shown. Otherwise it unsubscribes the old symbol,
        /// clears data, switches symbol, forgets the data operations and restored-data limit, then
        /// runs the callback before subscribing.
        /// </summary>
        internal bool ChangeSymbol(Symbol symbol, Action processBeforeSubscription)
        {
            if (symbol.Equals(Symbol))
            {
                return false;
            }
            Unsubscribe();
            ClearAllSeries();
            _subscribeParams.Symbol = symbol;
            _dataOperations = null;
            _lastDateBeforeSubscription = null;
            processBeforeSubscription();
            SubscribeData();

            return true;
        }

        /// <summary>
        /// The default provider gets the symbol plus the long interval text in parentheses. Other
        /// providers get only the short name. Without the symbol, only the interval text is
        /// returned.
        /// </summary>
        internal string GenerateDescription(bool includeSymbolName)
        {
            if (includeSymbolName)
            {
                if (Symbol.ProviderCode == AvailableProviders.ProviderCode.DefaultProvider)
                {
                    return string.Format("{0}({1})", Symbol.ShortName, IntervalDescription.GetLongDescription(CurrentInterval));
                }
                return Symbol.ShortName;
            }
            return IntervalDescription.GetLongDescription(CurrentInterval);
        }
        /// <summary>
        /// The leading space lets callers append the text directly. The currency is added only when
        /// it is set and valid.
        /// </summary>
        internal string GenerateMarketDescription()
        {
            if ((Currency != null) && _currency.IsValid)
            {
                return string.Format(" ({0}-{1})", Symbol.Market.ShortName, Currency.ToString());
            }
            return String.Format(" ({0})", Symbol.Market.ShortName);
        }

        /// <summary>
        /// Keeps one pointer per type: an existing one is returned unchanged, and the passed
        /// description is not applied to it. A new pointer is kept only if Init accepts the current
        /// series, and is then computed over all records. Otherwise null is returned.
        /// </summary>
        internal PointerBase AddPointer(PointerDescription pointerDescription)
        {
            var pointerBase = FindPointer(pointerDescription.Type);
            if (pointerBase != null)
            {
                return pointerBase;
            }
            pointerBase = PointerFactory.CreatePointer(pointerDescription);

            if (pointerBase.Init(PrepareInputSeriesForPointer()))
            {
                _pointers.Add(pointerBase);
                var recordCount = _timeSeries.Count;
                if (recordCount > 0)
                {
                    pointerBase.Calculate(recordCount);
                }
                DataChanged = true;
                return pointerBase;
            }

            return null;
        }

        /// <summary>
        /// true recomputes only each pointer's latest value after a live record. false recomputes
        /// everything after bulk changes. Nothing happens without records.
        /// </summary>
        private void RecalculatePointer(bool last)
        {
            if (_pointers.Count > 0)
            {
                var recordCount = _timeSeries.Count;
                if (recordCount > 0)
                {
                    if (last)
                    {
                        _pointers.ForEach(pointer => pointer.CalculateLast(recordCount));
                    }
                    else
                    {
                        _pointers.ForEach(pointer => pointer.Calculate(recordCount));
                    }
                }
            }
        }

        /// <summary>
        /// Passes the model's own lists, not copies. With no OHLC lists, open, min and max all
        /// point at the close list. Volume and LOP may be null.
        /// </summary>
        private InputSeries PrepareInputSeriesForPointer()
        {
            return new InputSeries
            {
                Open = _openSeries != null ? _openSeries : _valueSeries,
                Close = _valueSeries,
                Min = _minSeries != null ? _minSeries : _valueSeries,
                Max = _maxSeries != null ? _maxSeries : _valueSeries,
                Volume = _volumeSeries,
                Lop = _lopSeries,
            };
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift pointers that have not been checked yet.
        /// A pointer whose Init rejects the current series is dropped.
        /// </summary>
        private void ReinitPointers()
        {
            for (var i = _pointers.Count - 1; i >= 0; i--)
            {
                var inputSeries = PrepareInputSeriesForPointer();
                if (!_pointers[i].Init(inputSeries))
                {
                    _pointers.RemoveAt(i);
                }
            }
        }

        internal List<PointerType> GetAllPointersType()
        {
            return _pointers.Select(pointer => pointer.Type).ToList();
        }

        /// <summary>
        /// Compares Type.Value and returns the first match, or null.
        /// </summary>
        internal PointerBase FindPointer(PointerType pointerType)
        {
            return _pointers.Find(obj => (obj.Type.Value == pointerType.Value));
        }

        internal bool HasPointer(PointerType pointerType)
        {
            return FindPointer(pointerType) != null;
        }

        internal string GetPoinerLabel(PointerType pointerType, CultureInfo cultureInfo)
        {
            var pointer = FindPointer(pointerType);
            return pointer == null? null : pointer.GetLabel(cultureInfo);
        }

        /// <summary>
        /// Removes every pointer of that type and reports whether any existed.
        /// </summary>
        internal bool RemovePointer(PointerType pointerType)
        {
            return _pointers.RemoveAll(pointer => pointer.Type.Value == pointerType.Value) > 0;
        }
        
        internal void RemovePointers()
        {
            _pointers.Clear();
        }

        internal List<Param> GetPointerParams(PointerType pointerType)
        {
            var pointer = FindPointer(pointerType);
            return pointer == null ? null : pointer.Description.GetParamsCopy();
        }

        /// <summary>
        /// After the new params are set, all pointers are re-initialised and then only the changed
        /// one is recalculated over all records. Returns false when no pointer of that type exists.
        /// </summary>
        internal bool ChangePointerParams(PointerType pointerType, List<Param> pointerParams)
        {
            var pointer = FindPointer(pointerType);
            if (pointer == null)
            {
                return false;
            }
            pointer.Description.ChangeParams(pointerParams);
            ReinitPointers();
            var recordCount = _timeSeries.Count;
            if (recordCount > 0 )
            {
                pointer.Calculate(recordCount);
            }

            return true;
        }

        internal List<PointerDescription> GetAllpointersDescriptions()
        {
            return _pointers.Select(pointer => pointer.Description).ToList();
        }

        /// <summary>
        /// Set to false by InitModel when there is no volume series, changed by OnChartViewOption,
        /// and saved with the model.
        /// </summary>
        public bool VolumeShown
        {
            get
            {
                return _volumeShown;
            }
        }

        public bool LOPShown
        {
            get
            {
                return _LOPShown;
            }
        }

        /// <summary>
        /// Only the volume and LOP options change state. It does not set DataChanged.
        /// </summary>
        internal void OnChartViewOption(ChartOptions option, bool newValue)
        {
            switch (option)
            {
                case ChartOptions.Volume:
                    _volumeShown = newValue;
                    break;
                case ChartOptions.Lop:
                    _LOPShown = newValue;
                    break;               
            }
        }
        #endregion

        #region serialization

        /// <summary>
        /// Writes the series lists, then pointers, symbol, interval, record limit, and the session
        /// date and data operations only when set, then the view flags. The aggregator, reference,
        /// currency and data receiver are not saved.
        /// </summary>
        void IXSerializable.Serialize(XNode node)
        {
            var serializer = new XSerializer(node);

            //seria binarna
            BinarySerializeHelper.WriteList(serializer, NameTimeSeries, _timeSeries);
            BinarySerializeHelper.WriteList(serializer, NameTimeAsIntSeries, _timeSeriesAsInt);
            BinarySerializeHelper.WriteList(serializer, NameValueSeries, _valueSeries);
            BinarySerializeHelper.WriteList(serializer, NameVolumeSeries, _volumeSeries);
            BinarySerializeHelper.WriteList(serializer, NameLopSeries, _lopSeries);
            BinarySerializeHelper.WriteList(serializer, NameMinSeries, _minSeries);
            BinarySerializeHelper.WriteList(serializer, NameMaxSeries, _maxSeries);
            BinarySerializeHelper.WriteList(serializer, NameOpenSeries, _openSeries);

            SerializePointers(node);

            serializer.Serialize(NameSymbol, _subscribeParams.Symbol);
            serializer.Serialize(NameSubscribeDataTypeAndInterval, _subscribeParams.SubscribeDataTypeAndInterval);
            serializer.Serialize(NameMaxRecordCount, _maxRecordCount);

            if (_sessionDate != null)
            {
                serializer.Serialize(NameSessionDate, _sessionDate.Value);
            }
            if (_dataOperations != null)
            {
                serializer.Serialize(NameDataOperations, _dataOperations);
            }
            serializer.Serialize(NameVolumeSeriesShown, _volumeShown);
            serializer.Serialize(NameLOPSeriesShown, _LOPShown);
        }

        /// <summary>
        /// Adds a Pointers child with one Pointer node per pointer in list order, each holding the
        /// description and the pointer's own output series.
        /// </summary>
        private void SerializePointers(XNode node)
        {
            var pointersNode = new XNode(node, NamePointers);
            node.Nodes.Add(pointersNode);
            node = pointersNode;
            for (int i = 0; i < _pointers.Count; i++)
            {
                var pointer = _pointers[i];
                var pointerNode = new XNode(node, NamePointer);
                var serializer = new XSerializer(pointerNode);
                serializer.Serialize(NameDescription, pointer.Description);
                pointer.SerializeOutputSeries(pointerNode);
                node.Nodes.Add(pointerNode);
            }
        }

        /// <summary>
        /// The rebuilt params have no data receiver until UpdateDataReceiver is called. Series are
        /// read before pointers because pointers initialise against them. A missing session date is
        /// stored as DateTime.MinValue and becomes null. The last restored day then limits
        /// backfilling. The aggregator is rebuilt last from the restored lists.
        /// </summary>
        void IXSerializable.Deserialize(XNode node)
        {
            var serializer = new XSerializer(node);

            _subscribeParams = new SubscribeParams
                {
                    Symbol = serializer.Deserialize<Symbol>(NameSymbol, null),
                    SubscribeDataTypeAndInterval =
                        serializer.Deserialize<SubscribeDataTypeAndInterval>(NameSubscribeDataTypeAndInterval, null),
                    NeedInfoAboutDataOperation = true,
                };

            var dataDeserialize = DeserializeBasicSeries(serializer);
            // Pointers restore their saved output only when every series list was read without
            // error.
            DeSerializePointers(node, dataDeserialize);

            // Defaults to 0 when absent, which makes CanAddData accept data only while the model
            // is empty.
            _maxRecordCount = serializer.Deserialize(NameMaxRecordCount, 0);
            _sessionDate = serializer.Deserialize(NameSessionDate, DateTime.MinValue);
            _dataOperations = serializer.Deserialize<DataOperations>(NameDataOperations, null);
            if (_sessionDate == DateTime.MinValue)
            {
                _sessionDate = null;
            }
            _dataChanged = true;
            if (HasData)
            {
                _lastDateBeforeSubscription = _timeSeries.Last().Date;
            }
            else
            {
                _lastDateBeforeSubscription = null;
            }

            if (!_subscribeParams.SubscribeDataTypeAndInterval.IsSingleTickInterval())
            {
                AddAggregationSeriesAndAggregator();
            }

            _volumeShown = serializer.Deserialize(NameVolumeSeriesShown, true);
            _LOPShown = serializer.Deserialize(NameLOPSeriesShown, true);
        }

        /// <summary>
        /// Returns false on any exception. Lists read before the failure keep their new values, and
        /// the rest keep their old ones.
        /// </summary>
        private bool DeserializeBasicSeries(XSerializer serializer)
        {
            try
            {
                _timeSeries = BinarySerializeHelper.ReadBinaryDateTimeList(serializer, NameTimeSeries);
                _timeSeriesAsInt = BinarySerializeHelper.ReadBinaryIntList(serializer, NameTimeAsIntSeries);
                _valueSeries = BinarySerializeHelper.ReadBinaryDoubleList(serializer, NameValueSeries);
                _volumeSeries = BinarySerializeHelper.ReadBinaryDoubleList(serializer, NameVolumeSeries);
                _lopSeries = BinarySerializeHelper.ReadBinaryDoubleList(serializer, NameLopSeries);
                _minSeries = BinarySerializeHelper.ReadBinaryDoubleList(serializer, NameMinSeries);
                _maxSeries = BinarySerializeHelper.ReadBinaryDoubleList(serializer, NameMaxSeries);
                _openSeries = BinarySerializeHelper.ReadBinaryDoubleList(serializer, NameOpenSeries);
                return true;
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Without a Pointers node the current pointers are left as they are. Otherwise they are
        /// replaced, and a pointer whose Init rejects the restored series is skipped.
        /// </summary>
        private void DeSerializePointers(XNode node, bool deserializeData )
        {
            node = node.Nodes.Find(
                    n =>
                    {
                        return n.Tag == NamePointers;
                    });          
            if (node == null)
            {
                return;
            }
            _pointers.Clear();
            foreach(XNode pointerNode in node.Nodes)
            {
                var pointerBase = PointerFactory.CreatePointer(new XSerializer(pointerNode).Deserialize<PointerDescription>(NameDescription, null));
                if (pointerBase.Init(PrepareInputSeriesForPointer()))
                {
                    pointerBase.DeSerializeOutputSeries(pointerNode, deserializeData, _timeSeries.Count);
                    _pointers.Add(pointerBase);
                }
            }
        }

        #endregion


        /// <summary>
        /// SubscribeProviderStatus and UnsubscribeProviderStatus act only when the receiver set
        /// here is a Chart.
        /// </summary>
        internal void UpdateDataReceiver(IDataReceiver dataReceiver)
        {
            _subscribeParams.DataReceiver = dataReceiver;
        }
    }
}

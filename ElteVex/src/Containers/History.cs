/*
 * Holds a time-ordered history as parallel series plus a day-level date span, and derives new
 * histories from it. GetSubHistory and Clone produce instances with their own list copies, while
 * ApplyDataOperations rescales earlier points in place. Each Add method appends to a single
 * series, so callers must add to every non-null series to keep the indices aligned.
 */
using ElteVex.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using ElteVex.Provider.Aggregator;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

namespace ElteVex.Containers
{
  public class History : HistoryBase
  {
    /// <summary>
    /// Operation types whose integer value is at most this also divide the volume and lop series;
    /// higher types only rescale the price series.
    /// </summary>
    private const int LastVolumeAdjustingOperationType = 6;

    private DateTime _dateFrom;
    private DateTime _dateTo;

    public DateTime DateFrom => _dateFrom;

    public DateTime DateTo => _dateTo;

    #region Constructors (1)

    public History()
    {
    }

    /// <summary>
    /// The aggregator's lists are assigned, not copied. The non-null ones are then registered so
    /// that ResetAllSeries and AllocBuffer reach them.
    /// </summary>
    public History(AggregatorParams _params)
    {
      _timeSeries = _params.Times;
      _valueSeries = _params.Values;

      _openSeries = _params.Opens;
      _minSeries = _params.Mins;
      _maxSeries = _params.Maxs;
      _lopSeries = _params.Lops;
      _volumeSeries = _params.Volumes;

      this.InitContainerAllDataSeries();

      this.IntervalData = _params.OutputIntervalData;
      if (_timeSeries.Count > 0)
      {
        _dateFrom = _timeSeries.First().Date;
        _dateTo = _timeSeries.Last().Date;
      }
    }

    #endregion Constructors

    #region Methods (5)

    /// <summary>
    /// Selects the points with dateFrom &lt;= time &lt; dateTo, and sets the new span to the date
    /// part of the requested dates. Returns false when dateFrom &gt; dateTo or when nothing
    /// overlaps.
    /// </summary>
    public bool GetSubHistory(DateTime dateFrom, DateTime dateTo, out History history)
    {
      history = null;

      if (dateFrom > dateTo)
        return false;

      int n = Size;
      // When the history is empty, or every point lies inside the range (end exclusive), the
      // result is a full clone that keeps this history's span.
      if (n == 0 || (dateFrom <= _timeSeries[0] && _timeSeries[n - 1] < dateTo))
      {
        history = this.Clone();
        return true;
      }

      // A dateTo equal to the first time passes this check, but the loops find no point below it
      // and return false.
      if (dateTo < _timeSeries[0] || _timeSeries[n - 1] < dateFrom)
        return false;

      history = new History();

      // i is the first point at or after dateFrom and j is the last point before dateTo, so j >= i
      // - 1. Example: times 1, 5, 10 with range 6..7 give i = 2 and j = 1, which yields an empty
      // history and true.
      for (int i = 0; i < n; i++)
      {
        if (dateFrom <= _timeSeries[i])
        {
          for (int j = n - 1; j >= 0; j--)
          {
            if (_timeSeries[j] < dateTo)
            {
              CopyRange(_timeSeries, ref history._timeSeries, i, j);
              CopyRange(_valueSeries, ref history._valueSeries, i, j);
              CopyRange(_volumeSeries, ref history._volumeSeries, i, j);
              CopyRange(_lopSeries, ref history._lopSeries, i, j);
              CopyRange(_minSeries, ref history._minSeries, i, j);
              CopyRange(_maxSeries, ref history._maxSeries, i, j);
              CopyRange(_openSeries, ref history._openSeries, i, j);

              history.IntervalData = this.IntervalData;
              history.UpdateDates(dateFrom, dateTo);
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Copies indices from..to inclusive. A null source leaves the target's list as it was.
    /// </summary>
    private static void CopyRange<T>(List<T> inContainer, ref List<T> outContainer, int from, int to)
    {
      if (inContainer != null)
        outContainer = new List<T>(inContainer.GetRange(from, to - from + 1));
    }
    void UpdateDates(DateTime dateFrom, DateTime dateTo)
    {
      _dateFrom = dateFrom.Date;
      _dateTo = dateTo.Date;
    }

    /// <summary>
    /// Prefers the span of the stored times, then the given day for both bounds, then
    /// default(DateTime).
    /// </summary>
    public void UpdateDates(DateTime? day)
    {
      if (_timeSeries != null && _timeSeries.Count > 0)
        UpdateDates(_timeSeries[0].Date, _timeSeries[_timeSeries.Count - 1].Date);
      else if (day.HasValue)
        UpdateDates(day.Value, day.Value);
      else
        UpdateDates(default(DateTime), default(DateTime));
    }

    public History Clone()
    {
      History history = new History();
      this.CopyTo(history);
      history._dateFrom = _dateFrom;
      history._dateTo = _dateTo;
      return history;
    }

    /// <summary>
    /// Does nothing when the series was never created; the other Add methods behave the same way.
    /// </summary>
    public void AddTime(DateTime dateTime)
    {
      _timeSeries?.Add(dateTime);
    }

    public void AddValue(double value)
    {
      _valueSeries?.Add(value);
    }

    public void AddVolume(double value)
    {
      _volumeSeries?.Add(value);
    }

    public void AddLop(double value)
    {
      _lopSeries?.Add(value);
    }

    public void AddOpen(double value)
    {
      _openSeries?.Add(value);
    }

    public void AddMin(double value)
    {
      _minSeries?.Add(value);
    }

    public void AddMax(double value)
    {
      _maxSeries?.Add(value);
    }

    protected override void Serialize(XNode node)
    {
      base.Serialize(node);

      XSerializer serializer = new XSerializer(node);
      serializer.Serialize("DateFrom", _dateFrom);
      serializer.Serialize("DateTo", _dateTo);
    }

    /// <summary>
    /// On failure, ClearData wipes the partly read state before the exception is rethrown, leaving
    /// an empty instance.
    /// </summary>
    protected override void Deserialize(XNode node)
    {
      try
      {
        base.Deserialize(node);

        XSerializer serializer = new XSerializer(node);
        _dateFrom = serializer.Deserialize("DateFrom", default(DateTime));
        _dateTo = serializer.Deserialize("DateTo", default(DateTime));
      }
      catch (Exception)
      {
        ClearData();
        throw;
      }
    }

    protected override void ClearData()
    {
      base.ClearData();
      _dateFrom = _dateTo = default(DateTime);
    }

    public void ApplyDataOperations(ElteVex.DataOperations.DataOperations dataOperations)
    {
      int count = dataOperations.Count;
      for (int i = 0; i < count; i++)
        ApplyDataOperations(dataOperations[i]);
    }

    private void ApplyDataOperations(ElteVex.DataOperations.SingleDataOperation singleOperation)
    {
      if (Size == 0)
        return;

      DataOperationType operationType = singleOperation.Type;
      DateTime date = singleOperation.Date;
      double factor = singleOperation.GetFactor();

      // Only points before the day after the operation date are scaled. Example: times on days 1,
      // 2 and 3 with an operation on day 1 find day 2 at index 1, so only the day 1 point is
      // scaled.
      date = date.AddDays(1);

      // BinarySearch needs ascending times. On a miss, ~index is the index of the first later
      // point; 0 means every point is later, so nothing changes.
      int index = _timeSeries.BinarySearch(date);
      if (index < 0)
      {
        index = ~index;
        if (index == 0)
          return;
      }

      // The index acts as a count: entries 0..index-1 change.
      MultiplaySeriesValues(_valueSeries, index, factor);
      MultiplaySeriesValues(_openSeries, index, factor);
      MultiplaySeriesValues(_minSeries, index, factor);
      MultiplaySeriesValues(_maxSeries, index, factor);

      if ((int)operationType <= LastVolumeAdjustingOperationType)
      {
        DivideSeriesValues(_volumeSeries, index, factor);
        DivideSeriesValues(_lopSeries, index, factor);
      }
    }

    /// <summary>
    /// Clamps size to the series length and skips a null series.
    /// </summary>
    private void CalculateSeriesValues(List<double> series, int size, Func<double, double> operation)
    {
      if (series != null)
      {
        size = Math.Min(size, series.Count);
        for (int i = 0; i < size; i++)
          series[i] = operation(series[i]);
      }
    }

    private void MultiplaySeriesValues(List<double> series, int size, double factor)
    {
      CalculateSeriesValues(series, size, val => val * factor);
    }

    private void DivideSeriesValues(List<double> series, int size, double factor)
    {
      CalculateSeriesValues(series, size, val => val / factor);
    }
    #endregion Methods
  }
}

/*
 * Base storage for a history: a time list plus up to six optional double series that share its
 * indices, with an IntervalData describing the aggregation. A registry of the present series lets
 * ResetAllSeries and AllocBuffer act on all of them at once, so code that creates or replaces a
 * series must also add it there. Series become present through Init, a subclass constructor,
 * CopyTo, deserialization or AddAggregatedSeriesIfNoExist, and ClearData nulls them all.
 * Serialization writes each list under a fixed name and reads it back by the same name.
 */
using ElteVex.Interfaces;
using ElteVex.Provider.Aggregator;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ElteVex.Containers
{
  public class HistoryBase : IDataContainer, IXSerializable
  {
    /// <summary>
    /// The only list created up front. The double series stay null until they are chosen or read.
    /// </summary>
    protected List<DateTime> _timeSeries = new List<DateTime>();
    protected List<double> _valueSeries;
    protected List<double> _volumeSeries;
    protected List<double> _lopSeries;
    protected List<double> _openSeries;
    protected List<double> _minSeries;
    protected List<double> _maxSeries;
    /// <summary>
    /// Registry of the present double series. ResetAllSeries and AllocBuffer walk it, so a series
    /// missing from it keeps its data and capacity.
    /// </summary>
    protected readonly List<List<double>> _allDataSeries = new List<List<double>>();

    public IntervalData IntervalData;

    private XmlSerializer _intervalDataSerializer = new XmlSerializer(typeof(IntervalData));

    void IXSerializable.Deserialize(XNode node)
    {
      Deserialize(node);
    }

    void IXSerializable.Serialize(XNode node)
    {
      Serialize(node);
    }

    /// <summary>
    /// Null-safe, so it reads 0 after ClearData.
    /// </summary>
    public int Size => _timeSeries?.Count ?? 0;

    public List<double> Values => _valueSeries;

		public List<double> Volumes => _volumeSeries;

		public List<double> Lops => _lopSeries;

		public List<double> Opens => _openSeries;

		public List<double> Mins => _minSeries;

		public List<double> Maxs => _maxSeries;

		public List<DateTime> Times => _timeSeries;
		/// <summary>
		/// Throws InvalidOperationException when there are no times.
		/// </summary>
		public DateTime LastTime => _timeSeries.Last();

		/// <summary>
		/// True when the interval is not a single tick, as judged by IntervalData.
		/// </summary>
		public bool IsAggregated => !this.IntervalData.IsSingleTickInterval();

		#region Methods (6)
		/// <summary>
		/// Creates and registers an empty list for each requested series id. Ids without a case
		/// here are ignored.
		/// </summary>
		public void Init(SeriesId[] recordSeries)
    {
      for (int i = 0; i < recordSeries.Length; i++)
      {
        switch (recordSeries[i])
        {
          case SeriesId.Value:
            _valueSeries = new List<double>();
            _allDataSeries.Add(_valueSeries);
            break;
          case SeriesId.Volume:
            _volumeSeries = new List<double>();
            _allDataSeries.Add(_volumeSeries);
            break;
          case SeriesId.Lop:
            _lopSeries = new List<double>();
            _allDataSeries.Add(_lopSeries);
            break;
          case SeriesId.Open:
            _openSeries = new List<double>();
            _allDataSeries.Add(_openSeries);
            break;
          case SeriesId.Min:
            _minSeries = new List<double>();
            _allDataSeries.Add(_minSeries);
            break;
          case SeriesId.Max:
            _maxSeries = new List<double>();
            _allDataSeries.Add(_maxSeries);
            break;
        }
      }

      InitContainerAllDataSeries();
    }

    protected void InitContainerAllDataSeries()
    {
      if (_valueSeries != null)
        _allDataSeries.Add(_valueSeries);
      if (_openSeries != null)
        _allDataSeries.Add(_openSeries);
      if (_minSeries != null)
        _allDataSeries.Add(_minSeries);
      if (_maxSeries != null)
        _allDataSeries.Add(_maxSeries);
      if (_lopSeries != null)
        _allDataSeries.Add(_lopSeries);
      if (_volumeSeries != null)
        _allDataSeries.Add(_volumeSeries);
    }

    public virtual void ResetAllSeries()
    {
      foreach (var series in _allDataSeries)
        series.Clear();

      _timeSeries.Clear();
    }

		#region IDataContainer Members

		public bool HasData => _timeSeries.Count > 0;
    #endregion


    /// <summary>
    /// Pre-sizes every registered series and the time list. A capacity below the current count
    /// throws ArgumentOutOfRangeException, so count must be at least Size.
    /// </summary>
    public void AllocBuffer(int count)
    {
      foreach (var buffor in this._allDataSeries)
        buffor.Capacity = count;

      this._timeSeries.Capacity = count;
    }

    /// <summary>
    /// The target's registry is given its own copies of the series, so ResetAllSeries on a
    /// clone leaves the source's data intact.
    /// </summary>
    protected void CopyTo(HistoryBase output)
    {
      // Only non-null series are copied, so a series that is null here keeps whatever the target
      // already had. The target's registry is then rebuilt from its non-null series.
      if (_valueSeries != null)
        output._valueSeries = new List<double>(_valueSeries);
      if (_volumeSeries != null)
        output._volumeSeries = new List<double>(_volumeSeries);
      if (_lopSeries != null)
        output._lopSeries = new List<double>(_lopSeries);
      if (_openSeries != null)
        output._openSeries = new List<double>(_openSeries);
      if (_minSeries != null)
        output._minSeries = new List<double>(_minSeries);
      if (_timeSeries != null)
        output._timeSeries = new List<DateTime>(_timeSeries);
      if (_maxSeries != null)
        output._maxSeries = new List<double>(_maxSeries);

      output.InitContainerAllDataSeries();
      output.IntervalData = IntervalData;
    }


    #region serialization

    /// <summary>
    /// Each list is stored under the name that Deserialize looks it up by.
    /// </summary>
    protected virtual void Serialize(XNode node)
    {
      XSerializer serializer = new XSerializer(node);

      serializer.Serialize(nameof(IntervalData), IntervalData);
      BinarySerializeHelper.WriteList(serializer, "TimeSeries", _timeSeries);
      BinarySerializeHelper.WriteList(serializer, "ValueSeries", _valueSeries);
      BinarySerializeHelper.WriteList(serializer, "VolumeSeries", _volumeSeries);
      BinarySerializeHelper.WriteList(serializer, "LopSeries", _lopSeries);
      BinarySerializeHelper.WriteList(serializer, "MinSeries", _minSeries);
      BinarySerializeHelper.WriteList(serializer, "MaxSeries", _maxSeries);
      BinarySerializeHelper.WriteList(serializer, "OpenSeries", _openSeries);
    }

    protected virtual void Deserialize(XNode node)
    {
      XSerializer serializer = new XSerializer(node);

      IntervalData = serializer.Deserialize(nameof(IntervalData), new IntervalData());

      _timeSeries = BinarySerializeHelper.ReadBinaryDateTimeList(serializer, "TimeSeries");
      _valueSeries = ReadSeries(serializer, "ValueSeries");
      _volumeSeries = ReadSeries(serializer, "VolumeSeries");
      _lopSeries = ReadSeries(serializer, "LopSeries");
      _minSeries = ReadSeries(serializer, "MinSeries");
      _maxSeries = ReadSeries(serializer, "MaxSeries");
      _openSeries = ReadSeries(serializer, "OpenSeries");
    }

    /// <summary>
    /// Reads one series and registers it only when the read returned a list.
    /// </summary>
    private List<double> ReadSeries(XSerializer serializer, string nodName)
    {
      List<double> _list = BinarySerializeHelper.ReadBinaryDoubleList(serializer, nodName);

      if (_list != null)
        _allDataSeries.Add(_list);

      return _list;
    }
    #endregion

    internal void AddAggregatedSeriesIfNoExist()
    {
      // Open, min and max must exist before UpdateValues writes them; volume and lop stay
      // optional.
      CreateAggregatetSeriesIfNoExist(ref this._openSeries);
      CreateAggregatetSeriesIfNoExist(ref this._minSeries);
      CreateAggregatetSeriesIfNoExist(ref this._maxSeries);
    }

    /// <summary>
    /// A missing series is created, resized to the time list's length with 0 as the default, and
    /// registered, so existing indices line up.
    /// </summary>
    private void CreateAggregatetSeriesIfNoExist(ref List<double> list)
    {
      if (list == null)
      {
        list = new List<double>();
        Resize(list, _timeSeries.Count);
        _allDataSeries.Add(list);
      }
    }

    /// <summary>
    /// Overwrites one aggregated point in place. index must be below Size, and value, open, min and
    /// max must be non-null; volume and lop are written only when present.
    /// </summary>
    internal void UpdateValues(int index, AggregatedValue aggregatedValue)
    {
      _timeSeries[index] = aggregatedValue.DateTime;
      _valueSeries[index] = aggregatedValue.Value;
      _openSeries[index] = aggregatedValue.Open;
      _minSeries[index] = aggregatedValue.Min;
      _maxSeries[index] = aggregatedValue.Max;

      if (_volumeSeries != null)
        _volumeSeries[index] = aggregatedValue.Volume;
      if (_lopSeries != null)
        _lopSeries[index] = aggregatedValue.Lop;
    }

    /// <summary>
    /// Brings every non-null list, the time list included, to newSize, passing default values as
    /// the fill.
    /// </summary>
    internal void Resize(int newSize)
    {
      Resize(_timeSeries, newSize);
      Resize(_valueSeries, newSize);
      Resize(_openSeries, newSize);
      Resize(_minSeries, newSize);
      Resize(_maxSeries, newSize);
      Resize(_volumeSeries, newSize);
      Resize(_lopSeries, newSize);
    }

    private void Resize<T>(List<T> list, int newSize, T defaultValue = default(T)) where T : struct
    {
      if (list != null)
        list.Resize(newSize, defaultValue);
    }

    /// <summary>
    /// Drops all series instead of emptying them and replaces IntervalData. The registry is emptied
    /// too, so no old list stays reachable through it.
    /// </summary>
    protected virtual void ClearData()
    {
      _valueSeries = _volumeSeries = _lopSeries = _openSeries = _minSeries = _maxSeries = null;
      _timeSeries = null;
      IntervalData = new IntervalData();
      _allDataSeries.Clear();
    }
    #endregion
  }
}

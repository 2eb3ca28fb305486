/*
 * Accumulates a tick-interval history of records during synchronization. AddRecord appends each
 * record's time, and its value, volume and lop when present, to the series inherited from
 * HistoryBase. GetLastRecord rebuilds the newest record from those series. The last transaction
 * number and current step are kept alongside and cleared by ResetAllSeries. Clone copies the
 * series through CopyTo, then those extra fields and Day.
 */
using System;

namespace ElteVex.Containers
{
	public class Synchronization : HistoryBase
	{
		protected int _lastTransactionNumber;
		protected int _currentStep = 0;
		public DateTime Day;

		public int CurrentStep { get { return _currentStep; } }

		public Synchronization()
		{
            IntervalData = new IntervalData { Interval = Enums.Interval.Tick, Multiplicity = 1 };
		}

		public override void ResetAllSeries()
		{
			base.ResetAllSeries();
			_lastTransactionNumber = 0;
			_currentStep = 0;
		}

		public bool GetLastRecord(ref Record lastRecord)
		{
		    if (_timeSeries.Count <= 0) return false;
		    int index = _timeSeries.Count - 1;

		    lastRecord.SetTransactionNumber(_lastTransactionNumber);
		    lastRecord.SetTime(_timeSeries[index]);
		    // Optional series are read at the time series index only when they got a value for
		    // each added record, so that index belongs to the last record.
		    if (_valueSeries != null && _valueSeries.Count == _timeSeries.Count)
		        lastRecord.SetValue(_valueSeries[index]);
		    if (_volumeSeries != null && _volumeSeries.Count == _timeSeries.Count)
		        lastRecord.SetVolume(_volumeSeries[index]);
		    if (_lopSeries != null && _lopSeries.Count == _timeSeries.Count)
		        lastRecord.SetLop(_lopSeries[index]);
		    return true;
		}

		public void AddRecord(ref Record record)
		{
			_lastTransactionNumber = record.TransactionNumber;
			_timeSeries.Add(record.Time.Value);
			// An optional series grows only when the record carries that value, so it can fall
			// behind the time series, and GetLastRecord then leaves that field unset.
			if (_valueSeries != null && record.Value.HasValue)
				_valueSeries.Add(record.Value.Value);
			if (_volumeSeries != null && record.Volume.HasValue)
				_volumeSeries.Add(record.Volume.Value);
			if (_lopSeries != null && record.Lop.HasValue)
				_lopSeries.Add(record.Lop.Value);
		}

		public Synchronization Clone()
		{
			var clone = new Synchronization();
			CopyTo(clone);
			clone._lastTransactionNumber = _lastTransactionNumber;
			clone._currentStep = _currentStep;
			clone.Day = Day;
			return clone;
		}
	}
}

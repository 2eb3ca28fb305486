/*
 * Appends one received history record to the time, value, volume and lop series that
 * SynchronizationRsql inherits from Synchronization, then reports load progress in five-percent
 * steps of the time series' capacity.
 */
using System;
using System.Linq;
using ElteVex;
using ElteVex.Containers;
using RSQLClient.ReceivedMessagesParams;

namespace RSQLClient.Containers
{
    internal class SynchronizationRsql : Synchronization
    {
        #region public methods

        public bool AddSynchroRecord(ref HYParams paramsHY)
        {
            _lastTransactionNumber = paramsHY.TransactionNumber;

            if (_timeSeries.Count > 0)
            {
                // DateTime is passed by reference, so the helper may change the record's time,
                // based on the last stored time, before it is appended.
                TimeHelper.ShiftTimeIfNeed(_timeSeries.Last(), ref paramsHY.DateTime);
            }

            _timeSeries.Add(paramsHY.DateTime);

            if (_valueSeries != null)
            {
                _valueSeries.Add(paramsHY.Value);
            }
            if (_volumeSeries != null)
            {
                _volumeSeries.Add(paramsHY.Volume);
            }

            if (_lopSeries != null)
            {
                _lopSeries.Add(paramsHY.Lop);
            }

            // Integer percent of Count over Capacity; e.g. Count 50 with Capacity 200 gives 25,
            // which returns true once if _currentStep was below 25.
            int step = _timeSeries.Count * 100 / _timeSeries.Capacity;
            if (step % 5 == 0 && step > _currentStep)
            {
                _currentStep = step;
                return true;
            }

            return false;
        }

        #endregion
    }
}

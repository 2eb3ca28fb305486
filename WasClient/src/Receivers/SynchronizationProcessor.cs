/*
 * Tracks a contiguous run of record transaction numbers and feeds each expected record into a
 * Synchronization object. SetSynchronizationActive must be called first, and until then
 * SetLastRecord and ProcessRecord do nothing. SetLastRecord extends the known end of the run.
 * ProcessRecord accepts only the record whose number equals the next expected one, so records that
 * arrive out of order or after a gap are skipped.
 */
using System;
using ElteVex.Containers;
using ElteVex.Provider;

namespace WasClient.Receivers
{
    internal class SynchronizationProcessor
    {
        private readonly Synchronization _syncObj;

        public int FirstRecordId => _firstRecord;

        public bool SyncActive => _synchronizationActive;

        public bool SyncInProgress => _synchronizationActive && _firstRecord < _lastRecord;

        public bool SyncCurrentData => _synchronizationActive && _firstRecord == _lastRecord;

        public Synchronization Synchronization => _syncObj;

        /// <summary>
        /// Next expected transaction number, starting at 0. Together with _lastRecord it decides
        /// between catching up and following live data.
        /// </summary>
        private int _firstRecord;
        private int _lastRecord;

        private bool _synchronizationActive;

        public SynchronizationProcessor(DateTime sessionTime, SymbolProperties properties )
        {
            _syncObj = new Synchronization {Day = sessionTime};
            _syncObj.Init(properties.RecordSeries);
        }

        public void SetSynchronizationActive()
        {
            _synchronizationActive = true;
        }

        public void SetLastRecord(int recordId)
        {
            if (!_synchronizationActive)
            {
                return;
            }
            // The end only moves forward; a lower or repeated id leaves it unchanged.
            if (recordId > _lastRecord)
            {
                _lastRecord = recordId;
            }
        }

        public void ProcessRecord(ref Record record)
        {
            if (!_synchronizationActive)
            {
                return;
            }

            // Example: with first 4 and last 5, record 4 is added and first becomes 5, equal to
            // last. Record 5 then takes this branch, and both counters become 6.
            if (SyncCurrentData)
            {
                // zlicz dla pozniejszej synchronizacji
                if (record.TransactionNumber == _firstRecord)
                {
                    Synchronization.AddRecord(ref record);
                    // zwieksz licznik zsynchronizowanych 
                    _firstRecord += 1;
                    _lastRecord += 1;
                }
            }
            else
            {
                // zlicz dla pozniejszej synchronizacji
                if (record.TransactionNumber == _firstRecord)
                {
                    Synchronization.AddRecord(ref record);

                    if (_firstRecord < _lastRecord)
                    {
                        _firstRecord += 1;
                    }
                }
            }
        }
    }
}

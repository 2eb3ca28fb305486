/*
 * Base for loading a symbol's history. PrepareHistoryObj sizes a History buffer for an expected
 * record count. A subclass's ProcessHistoryData fills that buffer, and DecreaseRecordCount lowers
 * the expectation for each record it drops. IsHistoryProcessing reports whether more records are
 * still expected. SendHistory hands the same History instance to every registered receiver and can
 * cache it to a file. TryLoadAndSendHistory serves from that file instead.
 */
using ElteVex;
using ElteVex.Containers;
using ElteVex.Interfaces;
using ElteVex.Provider;
using RSQLClient.Enums;
using System;
using System.Collections.Generic;

namespace RSQLClient.DataReceivedObjects
{
    abstract class HistoryDataBase
    {
        protected bool _subscribeStarted;
        /// <summary>
        /// 6 values per record for bar intervals and 3 for Tick. Subclasses use this to skip a
        /// record's binary payload.
        /// </summary>
        protected readonly int _fieldCount;
        /// <summary>
        /// The number of records still expected. It is set by PrepareHistoryObj, lowered for each
        /// skipped record, and reset to 0 by StopSubscription.
        /// </summary>
        protected int _recordCount;
        protected StaticaInterval _staticaInterval;
        protected History _history;
        protected Symbol _symbol;

        internal abstract void ProcessHistoryData(byte[] data);
        protected abstract string PrepareHistoryPath();

        /// <summary>
        /// The cache directory depends on the stream provider code and the symbol's Isin and
        /// Market, so the symbol must be set before this is read.
        /// </summary>
        protected string HistoryFolder { get { return HistoryStorageHelper.GetDirectoryForHistory(AvailableProviders.ProviderCode.stream, _symbol.Isin, _symbol.Market); } }
        internal StaticaInterval StaticaInterval { get { return _staticaInterval; } }
        internal int DataReceiverCount { get { return _receivers.Count; } }

        protected List<IDataReceiver> _receivers = new List<IDataReceiver>();

        internal HistoryDataBase(StaticaInterval staticaInterval, Symbol symbol)
        {
            if (symbol == null)
            {
                throw new ArgumentNullException("symbol");
            }

            _staticaInterval = staticaInterval;
            _fieldCount = _staticaInterval != StaticaInterval.Tick ? 6 : 3;
            _symbol = symbol;
        }

        internal void StopSubscription()
        {
            _subscribeStarted = false;
            _recordCount = 0;
            _history = null;
        }

        internal bool IsHistoryProcessing()
        {
            // False before PrepareHistoryObj or after StopSubscription. Example: 100 expected with
            // 2 skipped gives 98, so processing continues until History.Size reaches 98.
            return _recordCount > 0 && _history != null && _history.Size < _recordCount;
        }

        /// <summary>
        /// Must run before ProcessHistoryData, which returns early while _history is null. Each
        /// call replaces the previous buffer.
        /// </summary>
        internal virtual void PrepareHistoryObj(int recordCount, SeriesId[] seriesId)
        {
            _recordCount = recordCount;
            _history = new History { IntervalData = IntervalHelper.TranslateFromStatica(_staticaInterval) };
            _history.Init(seriesId);
            _history.AllocBuffer(recordCount);
        }

        protected void DecreaseRecordCount()
        {
            _recordCount--;
        }

        internal void AddOrder(IDataReceiver receiver)
        {
            // Registers a receiver once. == on the interface compares references, so adding the
            // same object twice has no effect.
            if (_receivers.FindIndex(obj => obj == receiver) == -1)
            {
                _receivers.Add(receiver);
            }
        }

        /// <summary>
        /// Returns true when the last receiver is gone, which lets the caller drop this object.
        /// </summary>
        internal bool RemoveSubscriocion(IDataReceiver receiver)
        {
            _receivers.Remove(receiver);
            return _receivers.Count == 0;
        }

        /// <summary>
        /// Any failure while writing the cache is swallowed, so SendHistory still completes.
        /// </summary>
        private void SaveToFile()
        {
            try
            {
                HistoryStorageHelper.WriteFile(HistoryFolder, PrepareHistoryPath(), _history);
            }
            catch (Exception)
            {
            }
        }

        private bool LoadFromFile()
        {
            try
            {
                // The out argument overwrites _history, including with null when nothing is read.
                // If an exception is thrown, _history keeps its earlier value.
                HistoryStorageHelper.ReadFile<History>(HistoryFolder, PrepareHistoryPath(), out _history);
            }
            catch (Exception)
            {
            }

            return _history != null;
        }

        internal void SendHistory(bool save)
        {
            // Every receiver gets the same History object.
            foreach (IDataReceiver dr in _receivers)
            {
                dr.OnHistory(_history);
            }

            if (save)
            {
                SaveToFile();
            }
        }

        /// <summary>
        /// Returns true only when a cached history was loaded and sent. Otherwise the caller must
        /// request the data.
        /// </summary>
        internal bool TryLoadAndSendHistory()
        {
            try
            {
                if (LoadFromFile())
                {
                    SendHistory(false);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        internal void UpdateDates(DateTime? day)
        {
            if (_history != null)
            {
                _history.UpdateDates(day);
            }

        }
    }
}

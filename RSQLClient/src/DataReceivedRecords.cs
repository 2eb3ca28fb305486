/*
 * Holds the current record and a synchronization container for one set of series, and sends each
 * update to subscribed receivers. HS resets state and sizes the synchronization buffer. HY adds
 * synchronization records. HE marks synchronization done and loads its last record into the
 * current record. T2 and T3 parse live updates into the current record. Every handler returns
 * early when nobody is subscribed, so nothing is stored then.
 */
using System.Collections.Generic;
using ElteVex;
using ElteVex.Containers;
using ElteVex.Interfaces;
using RSQLClient.Containers;

namespace RSQLClient
{
    class DataReceivedRecords : IDataReceiveObject
    {
        private readonly Containers.SynchronizationRsql _synchronization = new Containers.SynchronizationRsql();
        private Record _record;

        private readonly List<IDataReceiver> _receiversList = new List<IDataReceiver>();
        private readonly HashSet<IDataReceiver> _receiversSet = new HashSet<IDataReceiver>();

        /// <summary>
        /// After HE this is the last synchronized record. After a T2 or T3 update it is the newest
        /// parsed one.
        /// </summary>
        public int LastTransactionNumber { get { return _record.TransactionNumber; } }
        public bool ReceivedSynchronization { get; private set; }

        public void Init(SeriesId[] recordSeries)
        {
            _record.Init(recordSeries);
            _synchronization.Init(recordSeries);
        }

        public void ResetAllData()
        {
            _record.ResetAllSeries();
            _synchronization.ResetAllSeries();
            ReceivedSynchronization = false;
        }

        public bool AddSubscribtion(IDataReceiver dataReceiver)
        {
            bool first = _receiversList.Count == 0;
            if (_receiversSet.Add(dataReceiver))
            {
                _receiversList.Add(dataReceiver);
            }

            
            // A late subscriber gets the finished synchronization at once. Before HE, or after a
            // reset, it gets nothing until the next synchronization is sent to all receivers.
            if (ReceivedSynchronization)
            {
                dataReceiver.OnSynchroniaztion(_synchronization);
            }
            
            return first;
        }

        public bool RemoveSubscribtion(IDataReceiver dataReceiver)
        {
            if (_receiversSet.Remove(dataReceiver))
            {
                _receiversList.Remove(dataReceiver);
            }
            return _receiversList.Count == 0;
        }

        public bool AreSubscriptedData()
        {
            return _receiversList.Count > 0;
        }

        public void CollectAllReceivers(HashSet<IDataReceiver> receivers)
        {
            for (int i = 0; i < _receiversList.Count; ++i)
                receivers.Add(_receiversList[i]);
        }

        private void SendRecordToReceivers()
        {
            for (int i = 0; i < _receiversList.Count; ++i)
            {
                IDataReceiver obj = _receiversList[i];
                obj.OnRecord(ref _record);
            }
        }
        private void SendSynchronizationToReceivers()
        {
            for (int i = 0; i < _receiversList.Count; ++i)
            {
                IDataReceiver obj = _receiversList[i];
                obj.OnSynchroniaztion(_synchronization);
            }
        }
        private void NotifySynchronizationStep(int step)
        {
            for (int i = 0; i < _receiversList.Count; ++i)
            {
                IDataReceiver obj = _receiversList[i];
                obj.OnSynchronizationStep(step);
            }
        }

        internal void SetDataHS(ref ReceivedMessagesParams.HSParams paramsHS)
        {
            if (!AreSubscriptedData())
                return;

            // Each HS starts from empty state: it clears the record, the synchronization data and
            // the received flag.
            ResetAllData();

            _synchronization.Day = paramsHS.SessionDate;
            // With zero records there is nothing to collect, so synchronization finishes here
            // instead of at HE.
            if (paramsHS.RecordsCount == 0)
            {
                ReceivedSynchronization = true;
                SendSynchronizationToReceivers();
                return;
            }
            _synchronization.AllocBuffer(paramsHS.RecordsCount);
        }

        internal void SetDataHE(ref ReceivedMessagesParams.HEParams paramsHE)
        {
            if (!AreSubscriptedData())
                return;

            ReceivedSynchronization = true;
            SendSynchronizationToReceivers();
            // Receivers are notified before the last synchronized record is copied into the
            // current record, so LastTransactionNumber changes only after they return.
            _synchronization.GetLastRecord(ref _record);
        }

        internal void SetDataHY(ref ReceivedMessagesParams.HYParams paramsHY)
        {
            if (!AreSubscriptedData())
                return;
            // Receivers hear about a step only when AddSynchroRecord returns true, and then they
            // get its CurrentStep.
            if (_synchronization.AddSynchroRecord(ref paramsHY))
                NotifySynchronizationStep(_synchronization.CurrentStep);
        }

        internal void SetDataT2(ref ReceivedMessagesParams.T2Params paramsT2)
        {
            if (!AreSubscriptedData())
                return;

            // The parser updates the current record in place. Only when it returns true do
            // receivers see the record, and only after that is it appended to the synchronization
            // data.
            if (RecordParser.SetDataT2(ref _record, ref paramsT2))
            {           
                SendRecordToReceivers();
                _synchronization.AddRecord(ref _record);
            }
        }

        internal void SetDataT3(ref ReceivedMessagesParams.T3Params paramsT3)
        {
            if (!AreSubscriptedData())
                return;

            if (RecordParser.SetDataT3(ref _record, ref paramsT3))
            {          
                SendRecordToReceivers();
                _synchronization.AddRecord(ref _record);
            }
        }
    }
}

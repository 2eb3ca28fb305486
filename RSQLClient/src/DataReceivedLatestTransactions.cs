/*
 * Holds the latest transaction for a symbol in the base class's _data and passes it to receivers,
 * but only while _data reports ReceivedAllRecords. TR records go through SetTransaction by record
 * type and trigger a send only when it returns true; T2 and T3 messages add a transaction
 * unconditionally and then try to send.
 */
using RSQLClient.ReceivedMessagesParams;
using ElteVex;
using ElteVex.Containers;
using ElteVex.Enums;
using ElteVex.Interfaces;

namespace RSQLClient
{
    class DataReceivedLatestTransactions : DataReceiveObject<LatestTransactions>
    {
        #region DataReceiveObject<LatestTransactions> Members

        protected override void OnSubscribe(ElteVex.Interfaces.IDataReceiver dataReceiver)
        {
            // A subscriber gets _data.Transaction at once, without the ReceivedAllRecords check
            // used for broadcasts.
            dataReceiver.OnLastTransaction(_data.Transaction);
        }

        #endregion

        internal void SetDataTR(ref TRParams paramsTR)
        {
            LatestTransactions.LastTransaction transaction = paramsTR.GetTransaction();

            if (_data.SetTransaction(paramsTR.RecordType, ref transaction))
            {
                SendTransactionToReceivers();
            }
        }

        private void SendTransactionToReceivers()
        {
            // Until all records have arrived, updates accumulate in _data and no receiver is
            // called.
            if (_data.ReceivedAllRecords)
            {
                for (int i = 0; i < _receiversList.Count; i++)
                {
                    _receiversList[i].OnLastTransaction(_data.Transaction);
                }
            }
        }

        internal void SetDataT3(ref T3Params paramsT3)
        {
            LatestTransactions.LastTransaction transaction = paramsT3.GetTransaction();

            _data.AddTransaction(ref transaction);

            SendTransactionToReceivers();
        }

        internal void SetDataT2(ref T2Params paramsT2)
        {
            LatestTransactions.LastTransaction transaction = paramsT2.GetTransaction();

            _data.AddTransaction(ref transaction);

            SendTransactionToReceivers();
        }
    }
}

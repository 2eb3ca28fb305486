/*
 * Holds a symbol's offer lines in _data, updated from OF messages through OffersParser and passed
 * by ref to receivers.
 */
using ElteVex;
using ElteVex.Containers;
using ElteVex.Interfaces;
using RSQLClient.Containers;
using RSQLClient.ReceivedMessagesParams;
using Sitana.Framework;

namespace RSQLClient
{
    class DataReceivedOffers: DataReceiveObject<OffersLines>
    {
        #region DataReceiveObject<OffersLines> Members

        protected override void OnSubscribe(IDataReceiver dataReceiver)
        {
            dataReceiver.OnOffersLine(ref _data);
        }

        #endregion

        internal void OnMessageOF(ref OFParams paramsOF)
        {
            OffersParser.SetDataOF(ref _data, ref paramsOF);

            // Receivers are called only when the update leaves HasData true; OnSubscribe hands out
            // _data without this check.
            if (_data.HasData)
            {
                SendOffersToReceivers();
            }
        }

        /// <summary>
        /// Wysłanie aktualnych danych 
        /// </summary>
        private void SendOffersToReceivers()
        {
            for (int i = 0; i < _receiversList.Count; i++)
            {
                _receiversList[i].OnOffersLine(ref _data);
            }
        }

    }
}

/*
 * Base for subscription objects that keep a data container and a list of receivers. The list keeps
 * the order receivers were added, and the set beside it rejects duplicates, so the two must always
 * change together. When the container already holds data, a new subscriber gets it right away
 * through the derived class's OnSubscribe.
 */
using System.Collections.Generic;
using ElteVex;
using ElteVex.Interfaces;

namespace RSQLClient
{
    abstract class DataReceiveObject<Container> : IDataReceiveObject where Container : IDataContainer, new()
    {
        protected abstract void OnSubscribe(IDataReceiver dataReceiver);

        private void Clear()
        {
            ResetAllData();

            _receiversList.Clear();
            _receiversSet.Clear();
        }

        protected Container _data = new Container();
        protected List<IDataReceiver> _receiversList = new List<IDataReceiver>();
        private HashSet<IDataReceiver> _receiversSet = new HashSet<IDataReceiver>();

        public virtual void ResetAllData()
        {
            _data.ResetAllSeries();
        }

        /// <summary>
        /// Returns true if the list was empty before this call. A duplicate receiver is not added
        /// again, but it still gets OnSubscribe.
        /// </summary>
        public bool AddSubscribtion(IDataReceiver dataReceiver)
        {
            bool first = _receiversList.Count == 0;
            if (_receiversSet.Add(dataReceiver))
            {
                _receiversList.Add(dataReceiver);
            }

            if (_data.HasData)
            {
                OnSubscribe(dataReceiver);
            }

            return first;
        }

        /// <summary>
        /// Returns true when no receivers remain, including when this receiver was never
        /// subscribed.
        /// </summary>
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
    }
}

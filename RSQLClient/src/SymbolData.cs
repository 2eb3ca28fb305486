/*
 * Holds the live and historical market data kept for one symbol and turns receiver subscriptions
 * into outgoing request bytes. Subscribe and unsubscribe calls register receivers with four
 * per-type stores and with history and history-operation lists, returning bytes only when the
 * request state must change. Incoming messages are routed by the OnMessage methods to the stores
 * that own the affected data. History requests are queued per interval and day and served one at a
 * time: PrepareHistoryObj selects the target, ProcessHistoryData feeds it, and CommitHistory
 * finishes it and raises SubscribeHistoryEventHandler with the next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElteVex;
using ElteVex.DataOperations;
using ElteVex.Enums;
using ElteVex.Interfaces;
using ElteVex.Provider;
using RSQLClient.DataReceivedObjects;
using RSQLClient.Enums;
using Sitana.Framework.Settings;

namespace RSQLClient
{
    class SymbolData
    {
        /// <summary>
        /// Folder, relative to the Serializator storage, where the per-symbol history-operations
        /// file is saved and loaded.
        /// </summary>
        const string _operationSubFolder = "HistoryOperations";
        public readonly Symbol Symbol;
        public readonly SymbolProperties Properties;
        /// <summary>
        /// Four independent stores, one per live data type; each keeps its own receivers, which
        /// SubscribeCurrent, StopSubscribe and ReSubscribe query separately.
        /// </summary>
        DataReceivedCurrentState _dataCurrentState = new DataReceivedCurrentState();
        DataReceivedOffers _dataOffers = new DataReceivedOffers();
        DataReceivedRecords _dataRecords = new DataReceivedRecords();
        DataReceivedLatestTransactions _dataLatestTransaction = new DataReceivedLatestTransactions();
        /// <summary>
        /// Pending end-of-day history request; null when none is queued, after it is committed, or
        /// after it was served from local data.
        /// </summary>
        HistoryDataEod _historyDataEod;
        /// <summary>
        /// Pending intraday requests, one per interval and day; after sorting in SubscribeHistory
        /// the last entry is the next one served or requested.
        /// </summary>
        readonly List<HistoryDataIntra> _historyDataIntra = new List<HistoryDataIntra>();
        /// <summary>
        /// Request currently receiving data: set by PrepareHistoryObj, cleared by CommitHistory,
        /// MarkHistoryDataAsNoOrder or when its last receiver leaves.
        /// </summary>
        HistoryDataBase _currentHistoryData;

        /// <summary>
        /// Current session date, used as the upper bound of history ranges and to pick a usable
        /// operations object.
        /// </summary>
        DateTime _sessionDate;

        public event SubscribeHistoryDelegate SubscribeHistoryEventHandler;
        /// <summary>
        /// Receivers already told the session date; only a first Add triggers OnSessionChanged in
        /// SubscribeCurrent.
        /// </summary>
        HashSet<IDataReceiver> _currentDataReceivers = new HashSet<IDataReceiver>();
        DataOperations _dataOperations;
        /// <summary>
        /// Receivers waiting for or holding history-operation data; OnMessageOP, and
        /// CheckHistoryOperation with a null receiver, deliver to every one of them.
        /// </summary>
        HashSet<IDataReceiver> _historyOperationsReceiver = new HashSet<IDataReceiver>();
        /// <summary>
        /// Set once an operations request is returned so further receivers during the wait add no
        /// duplicate request; cleared by MarkHistoryDataAsNoOrder.
        /// </summary>
        bool _sendHistoryOperationRequest;
        /// <summary>
        /// Last inherit flag from a CS or SW message; OnMessageSG applies group status only while
        /// it is true.
        /// </summary>
        bool _inheritStatusFromParentGroup;

        internal bool AreSubscribedDataOperations => _historyOperationsReceiver.Count >0;
        internal bool IsSubscribedHistory => _historyDataIntra.Count > 0 || _historyDataEod != null;

        public SymbolData(Symbol symbol, SymbolProperties properties, DateTime sessionDate)
        {
            if (symbol == null || properties == null)
            {
                throw new ArgumentNullException(nameof(symbol));
            }

            Symbol = symbol;
            Properties = properties;
            _sessionDate = sessionDate;
            _dataRecords.Init(properties.RecordSeries);
        }

        /// <summary>
        /// True only for a non-null false, meaning the type was requested but AddSubscribtion
        /// returned false; null stands for a type not requested.
        /// </summary>
        bool IsNextSubscription( bool? subscribed)
        {
            return subscribed != null && !(bool) subscribed;
        }

        internal byte[] SubscribeCurrent(SubscribeParams subscribeParams, DateTime? sessionDate)
        {
            if (!subscribeParams.SubscribeDataTypeAndInterval.SubscribeCurrent)
            {
                return null;
            }

            // The session date goes out only the first time a receiver is added here, and only
            // when a date is given.
            if (_currentDataReceivers.Add(subscribeParams.DataReceiver) && sessionDate != null)
            {
                subscribeParams.DataReceiver.OnSessionChanged((DateTime)sessionDate);
            }

            // Records use a plain bool because the result also decides synchronization; the other
            // three stay null when not requested.
            bool dataRecordsFirstListener = false;
            bool? dataCurrentStateFirstListener = null;
            bool? dataOffersFirstListener = null;
            bool? dataLatestTransactionsFirstListener = null;
            if (subscribeParams.SubscribeDataTypeAndInterval.SubscribeRecords)
            {
                dataRecordsFirstListener = _dataRecords.AddSubscribtion(subscribeParams.DataReceiver);
            }

            if (subscribeParams.SubscribeDataTypeAndInterval.SubscribeCurrentState)
            {
                dataCurrentStateFirstListener = _dataCurrentState.AddSubscribtion(subscribeParams.DataReceiver);
            }

            if (subscribeParams.SubscribeDataTypeAndInterval.SubscribeOffers)
            {
                dataOffersFirstListener = _dataOffers.AddSubscribtion(subscribeParams.DataReceiver);
            }

            if (subscribeParams.SubscribeDataTypeAndInterval.SubscribeLatestTransactions)
            {
                dataLatestTransactionsFirstListener = _dataLatestTransaction.AddSubscribtion(subscribeParams.DataReceiver);
            }

            List<byte> dataToSend = new List<byte>();

            // A subscribe message is added unless some requested type returned false from
            // AddSubscribtion. Example: records and offers requested, records true, offers false,
            // so no subscribe, yet the records check below still appends a synchronization. With
            // no type requested every value is null and subscribe is still added.
            if (!(IsNextSubscription(subscribeParams.SubscribeDataTypeAndInterval.SubscribeRecords ? (bool?)dataRecordsFirstListener : null) || IsNextSubscription(dataCurrentStateFirstListener) ||
                  IsNextSubscription(dataOffersFirstListener) || IsNextSubscription(dataLatestTransactionsFirstListener)))
            {
                dataToSend.AddRange(SendMessageHelper.FormatSubscribe(Symbol));
            }

            if (dataRecordsFirstListener)
            {
                dataToSend.AddRange(SendMessageHelper.FormatSynchronization(Symbol));
            }

            // Null rather than an empty array tells the caller there is nothing to send.
            return dataToSend.Count == 0 ? null : dataToSend.ToArray();
        }

        internal bool StopSubscribe(UnSubscribeParams unsubscribeParams, out byte[] dataToSend)
        {
            // Bool &= does not short-circuit, so the receiver is removed from all four stores even
            // after an earlier one returned false.
            bool allUnsubscribe = true;
            allUnsubscribe &= _dataCurrentState.RemoveSubscribtion(unsubscribeParams.DataReceiver);
            allUnsubscribe &= _dataOffers.RemoveSubscribtion(unsubscribeParams.DataReceiver);
            allUnsubscribe &= _dataRecords.RemoveSubscribtion(unsubscribeParams.DataReceiver);
            allUnsubscribe &= _dataLatestTransaction.RemoveSubscribtion(unsubscribeParams.DataReceiver);

            // The unsubscribe message depends only on the four live stores and is built before
            // history and operation cleanup; the return value additionally requires those to be
            // empty.
            dataToSend = allUnsubscribe ? SendMessageHelper.FormatUnsubscribe(unsubscribeParams.Symbol) : null;

            _currentDataReceivers.Remove(unsubscribeParams.DataReceiver);

            allUnsubscribe &= RemoveNotReceivedHistory(unsubscribeParams);
            allUnsubscribe &= RemoveDataOperationSubscription(unsubscribeParams.DataReceiver);

            return allUnsubscribe;
        }

        internal List<byte> ReSubscribe(bool subscribeLostTransaction)
        {
            const bool resubscribe = true;
            bool subscribe = false;
            bool synchronize = false;

            if (_dataRecords.AreSubscriptedData())
            {
                subscribe |= resubscribe;

                var lastTransactionNumber = _dataRecords.LastTransactionNumber;
                // With lost-transaction recovery and a positive last number, only the
                // lost-transaction request is returned, skipping subscribe and synchronization for
                // the other types. Example: last number 0 falls through to subscribe plus
                // synchronization.
                if (subscribeLostTransaction && lastTransactionNumber > 0)
                {
                    return new List<byte>(SendMessageHelper.FormatLostTransaction(Symbol, _dataRecords.LastTransactionNumber));
                }

                synchronize = true;
            }

            // The other three types need a subscribe but no synchronization.
            if (_dataCurrentState.AreSubscriptedData() || _dataOffers.AreSubscriptedData() || _dataLatestTransaction.AreSubscriptedData())
            {
                subscribe |= resubscribe;
            }

            var dataToSend = new List<byte>();
            if (subscribe)
            {
                dataToSend.AddRange(SendMessageHelper.FormatSubscribe(Symbol));
            }

            if (synchronize)
            {
                dataToSend.AddRange(SendMessageHelper.FormatSynchronization(Symbol));
            }

            // Returns an empty list, not null, when nothing is subscribed.
            return dataToSend;
        }

        internal void OnMessageCS(ref ReceivedMessagesParams.CSParams paramsCS)
        {
            // Stored before the store update so a later SG message knows whether group status
            // applies.
            _inheritStatusFromParentGroup = paramsCS.InheritStatusFromParentGroup;
            _dataCurrentState.OnMessageCS(ref paramsCS);
        }

        internal void OnMessageOF(ref ReceivedMessagesParams.OFParams paramsOF)
        {
            _dataOffers.OnMessageOF(ref paramsOF);
        }

        internal void OnMessageHS(ref ReceivedMessagesParams.HSParams paramsHS)
        {
            // The records store receives the symbol's session date through the params.
            paramsHS.SessionDate = _sessionDate;
            _dataRecords.SetDataHS(ref paramsHS);
        }

        internal void OnMessageHE(ref ReceivedMessagesParams.HEParams paramsHE)
        {
            _dataRecords.SetDataHE(ref paramsHE);
        }

        internal void OnMessageHY(ref ReceivedMessagesParams.HYParams paramsHY)
        {
            _dataRecords.SetDataHY(ref paramsHY);
        }

        internal void OnMessageT2(ref ReceivedMessagesParams.T2Params paramsT2)
        {
            // T2 and T3 update current state, records and latest transactions; offers are not
            // touched.
            _dataCurrentState.SetDataT2(ref paramsT2);
            _dataRecords.SetDataT2(ref paramsT2);
            _dataLatestTransaction.SetDataT2(ref paramsT2);
        }

        internal void OnMessageT3(ref ReceivedMessagesParams.T3Params paramsT3)
        {
            _dataCurrentState.SetDataT3(ref paramsT3);
            _dataRecords.SetDataT3(ref paramsT3);
            _dataLatestTransaction.SetDataT3(ref paramsT3);
        }

        internal void SetSessionDate(DateTime sessionDate)
        {
            // Receivers from all four stores are merged into a set so one subscribed to several
            // types is notified once.
            HashSet<IDataReceiver> currentSessionDataReceiver = new HashSet<IDataReceiver>();

            // Only the date part is kept; the time of day is dropped.
            _sessionDate = sessionDate.Date;
            _dataCurrentState.CollectAllReceivers(currentSessionDataReceiver);
            _dataOffers.CollectAllReceivers(currentSessionDataReceiver);
            _dataRecords.CollectAllReceivers(currentSessionDataReceiver);
            _dataLatestTransaction.CollectAllReceivers(currentSessionDataReceiver);

            // Receivers were collected before this reset of every store and are notified
            // afterwards with the new date.
            ClearData(true);

            SendSessionDateToReceivers(currentSessionDataReceiver.ToArray());
            return;
        }

        /// <summary>
        /// With all false only current state and offers are reset; records and latest transactions
        /// are kept.
        /// </summary>
        internal void ClearData(bool all)
        {
            _dataCurrentState.ResetAllData();
            _dataOffers.ResetAllData();

            if (all)
            {
                _dataRecords.ResetAllData();
                _dataLatestTransaction.ResetAllData();
            }
        }

        private void SendSessionDateToReceivers(IDataReceiver[] listReceivers)
        {
            if (listReceivers == null || listReceivers.Length == 0)
            {
                return;
            }

            var length = listReceivers.Length;
            for (int i = 0; i < length; ++i)
            {
                listReceivers[i].OnSessionChanged(_sessionDate);
            }
        }

        internal void OnMessageES(Market market)
        {
            // End of session applies only when the symbol is on the given market.
            if (!Symbol.IsOnMarket(market))
            {
                return;
            }

            _dataCurrentState.SetEndSessionStatus();
        }

        internal void OnMessageLO(ref ReceivedMessagesParams.LOParams paramsLO)
        {
            _dataCurrentState.SetDataLO(ref paramsLO);
        }
        internal void OnMessageM8(ref ReceivedMessagesParams.M8Params paramsM8)
        {
            _dataCurrentState.SetDataM8(ref paramsM8);
        }
        internal void OnMessageO2(ref ReceivedMessagesParams.O2Params paramsO2)
        {
            _dataCurrentState.SetDataO2(ref paramsO2);
        }
        internal void OnMessageMI(ref ReceivedMessagesParams.MIParams paramsMI)
        {
            _dataCurrentState.SetDataMi(ref paramsMI);
        }
        internal void OnMessageMM(ref ReceivedMessagesParams.MMParams paramsMM)
        {
            _dataCurrentState.SetDataMM(ref paramsMM);
        }
        internal void OnMessageOD(ref ReceivedMessagesParams.ODParams paramsOD)
        {
            _dataCurrentState.SetDataOD(ref paramsOD);
        }
        internal void OnMessageTI(ref ReceivedMessagesParams.TIParams paramsTI)
        {
            _dataCurrentState.SetDataTI(ref paramsTI);
        }

        internal void OnMessageTR(ref ReceivedMessagesParams.TRParams paramsTR)
        {
            _dataLatestTransaction.SetDataTR(ref paramsTR);
        }

        internal bool Contains(Symbol symbol)
        {
            return Symbol.GetHashCode() == symbol.GetHashCode();
        }

        internal bool ContainsSymbol(string shortName, Market market)
        {
            return Symbol.ShortName == shortName && Symbol.IsOnMarket(market);
        }

        internal bool ContainsSymbol(string isin)
        {
            return Symbol.Isin == isin;
        }

        internal bool IsOnGPW()
        {
            return Symbol.IsOnMarket(SymbolsTools.GPWMarket);
        }
        internal void OnMessageSG(ref ReceivedMessagesParams.SGParams paramsSG)
        {
            // Group status overrides the symbol's own only while inheriting and when the group
            // code matches, ignoring case.
            if (_inheritStatusFromParentGroup && Properties.MarketGroupCode.Equals(paramsSG.MarketGroup, StringComparison.OrdinalIgnoreCase))
            {
                _dataCurrentState.SetSymbolStatus(paramsSG.Status);
            }
        }
        internal void OnMessageSW(ref ReceivedMessagesParams.SWParams paramsSW)
        {
            _inheritStatusFromParentGroup = paramsSW.InheritStatusFromParentGroup;
            _dataCurrentState.SetSymbolStatus(paramsSW.Status);
        }

        internal List<byte> SubscribeHistory(SubscribeParams subscribeParams)
        {
            List<byte> dataToSend = new List<byte>();

            // Operations data is gathered first and returned even when no history is requested.
            if (subscribeParams.NeedInfoAboutDataOperation)
            {
                var dataToSendForOperation = CheckHistoryOperation(subscribeParams.DataReceiver);
                if (dataToSendForOperation != null)
                {
                    dataToSend.AddRange(dataToSendForOperation);
                }
            }

            if (!subscribeParams.SubscribeDataTypeAndInterval.SubscribeHistory)
            {
                return dataToSend;
            }

            // The range ends the day before the session date; a given HistoryDate narrows it to
            // that single day, and SessionCount above 1 lets GetDateFrom set the start, returning
            // only the operations bytes when it fails.
            DateTime dateTo = _sessionDate.AddDays(-1);

            DateTime dateFrom = DateTime.Today;

            if (subscribeParams.SubscribeDataTypeAndInterval.HistoryDate != null)
            {
                dateFrom = dateTo = (DateTime)subscribeParams.SubscribeDataTypeAndInterval.HistoryDate;
            }
            else if (subscribeParams.SubscribeDataTypeAndInterval.SessionCount > 1 && !subscribeParams.SubscribeDataTypeAndInterval.GetDateFrom(_sessionDate, out dateFrom))
            {
                return dataToSend;
            }

            var nominalInterval = subscribeParams.SubscribeDataTypeAndInterval.IntervalData.Interval;
            var staticaInterval = IntervalHelper.TranslateToStatica(subscribeParams.SubscribeDataTypeAndInterval.IntervalData);
            // Daily and longer intervals share one end-of-day object; shorter ones get one object
            // per day.
            if (nominalInterval >= Interval.Day)
            {
                // A further receiver joins the pending request instead of creating another.
                if (_historyDataEod != null)
                {
                    _historyDataEod.AddOrder(subscribeParams.DataReceiver);
                }
                else
                {
                    _historyDataEod = new HistoryDataEod(IntervalHelper.TranslateToStatica(subscribeParams.SubscribeDataTypeAndInterval.IntervalData),
                        subscribeParams.DataReceiver, subscribeParams.Symbol);
                }

                // When local data was loaded and sent and is up to date for the session, the
                // object is dropped and nothing is requested; otherwise history up to dateTo is
                // requested.
                if (_historyDataEod.TryLoadAndSendHistory() && _historyDataEod.IsUpToDate(_sessionDate))
                {
                    _historyDataEod = null;
                    return dataToSend;
                }

                dataToSend.AddRange(SendMessageHelper.FormatHistory(Symbol, dateTo, staticaInterval));
            }
            else
            {
                // Walks back one day at a time from dateTo to dateFrom, reusing an entry with the
                // same interval and day. Example: dateFrom Monday, dateTo Wednesday gives entries
                // for Wednesday, Tuesday and Monday.
                while (dateFrom <= dateTo)
                {
                    HistoryDataIntra historyDataIntra = _historyDataIntra.FirstOrDefault(
                        obj => obj.StaticaInterval == staticaInterval && obj.Day == dateTo);

                    if (historyDataIntra != null)
                    {
                        historyDataIntra.AddOrder(subscribeParams.DataReceiver);
                    }
                    else
                    {
                        historyDataIntra = new HistoryDataIntra(IntervalHelper.TranslateToStatica(subscribeParams.SubscribeDataTypeAndInterval.IntervalData), dateTo,
                            subscribeParams.DataReceiver, subscribeParams.Symbol);
                        _historyDataIntra.Add(historyDataIntra);
                    }

                    dateTo = dateTo.AddDays(-1);
                }

                // Entries are served from the end: each loaded locally is removed, the first that
                // can't be is requested, and the rest are chained later by CommitHistory.
                _historyDataIntra.Sort();

                while (_historyDataIntra.Count > 0)
                {
                    var find = _historyDataIntra.Last();
                    if (find.TryLoadAndSendHistory())
                    {
                        _historyDataIntra.RemoveAt(_historyDataIntra.Count - 1);
                    }
                    else
                    {
                        dataToSend.AddRange(SendMessageHelper.FormatHistory(Symbol, find.Day, staticaInterval));
                        break;
                    }
                }
            }

            return dataToSend;
        }

        /// <summary>
        /// Stops every pending request and clears the current target and the operations-request
        /// flag, so a later CheckHistoryOperation may request again.
        /// </summary>
        internal void MarkHistoryDataAsNoOrder()
        {
            if (_historyDataEod != null)
            {
                _historyDataEod.StopSubscription();
            }

            foreach (var hid in _historyDataIntra)
            {
                hid.StopSubscription();
            }

            _currentHistoryData = null;
            _sendHistoryOperationRequest = false;
        }

        internal bool IsPrepared()
        {
            // True once PrepareHistoryObj found a matching pending request.
            return _currentHistoryData != null;
        }

        internal bool IsHistoryProcessing()
        {
            if (_currentHistoryData == null)
            {
                return false;
            }

            return _currentHistoryData.IsHistoryProcessing();
        }

        internal void ProcessHistoryData(byte[] decompressData)
        {
            // Data arriving without a prepared target is ignored.
            if (_currentHistoryData == null)
            {
                return;
            }

            _currentHistoryData.ProcessHistoryData(decompressData);
        }

        /// <summary>
        /// End-of-day always drops the EOD object; intraday removes only the entry with matching
        /// day and interval. The next pending request is then raised through
        /// SubscribeHistoryEventHandler, with null when none remain.
        /// </summary>
        internal void CommitHistory(DateTime? day, int interval)
        {
            if (_currentHistoryData != null)
            {
                _currentHistoryData.UpdateDates(day);
            }

            if (interval == (int)StaticaInterval.EndOfDay)
            {
                if (_currentHistoryData != null)
                {
                    _currentHistoryData.SendHistory(true);
                }

                _historyDataEod = null;
                _currentHistoryData = null;
            }
            else
            {
                // Intraday entries are keyed by day, so a missing day throws.
                if (!day.HasValue)
                {
                    throw new ArgumentException("Brak daty dnia dla historii intra");
                }

                var first = _historyDataIntra.FirstOrDefault(
                    obj => (int)obj.StaticaInterval == interval && obj.Day == day.Value);
                if (first != null)
                {
                    if (_currentHistoryData != null)
                    {
                        _currentHistoryData.SendHistory(true);
                    }

                    _currentHistoryData = null;
                    _historyDataIntra.Remove(first);
                }
            }

            SubscribeNextHistory();
        }

        /// <summary>
        /// Must run before ProcessHistoryData; an unmatched interval or day leaves
        /// _currentHistoryData null, so later data is dropped.
        /// </summary>
        public void PrepareHistoryObj(DateTime? day, int interval, int recordCount)
        {
            if (interval == (int)StaticaInterval.EndOfDay)
            {
                _currentHistoryData = _historyDataEod;
            }
            else
            {
                if (!day.HasValue)
                {
                    throw new ArgumentException("Brak daty dnia dla historii intra");
                }

                _currentHistoryData = _historyDataIntra.FirstOrDefault(
                    obj => (int)obj.StaticaInterval == interval && obj.Day == day.Value);
            }

            if (_currentHistoryData != null)
            {
                var seriesIds = Properties.RecordSeries;
                // Intervals above zero get three extra series. Array.Resize allocates a new array,
                // so Properties.RecordSeries stays unchanged. Example: 4 series become 7, the new
                // ones at indexes 4, 5 and 6.
                if (interval > 0)
                {
                    int orgLenght = seriesIds.Length;
                    Array.Resize(ref seriesIds, orgLenght + 3);
                    seriesIds[orgLenght++] = SeriesId.RTableLowValues;
                    seriesIds[orgLenght++] = SeriesId.RTableHighValues;
                    seriesIds[orgLenght] = SeriesId.RTableCloseValues;
                }

                _currentHistoryData.PrepareHistoryObj(recordCount, seriesIds);
            }
        }

        /// <summary>
        /// Builds the request for the next pending history: end-of-day first, otherwise the last
        /// intraday entry; null when nothing is pending.
        /// </summary>
        internal byte[] PrepareSubscribtionhistoryData()
        {
            if (_historyDataEod != null)
            {
                return SendMessageHelper.FormatHistory(Symbol, DateTime.Today, _historyDataEod.StaticaInterval);
            }

            if (_historyDataIntra.Count > 0)
            {
                var data = _historyDataIntra.Last();
                return SendMessageHelper.FormatHistory(Symbol, data.Day, data.StaticaInterval);
            }

            return null;
        }

        private void SubscribeNextHistory()
        {
            SubscribeHistoryEventHandler?.Invoke(PrepareSubscribtionhistoryData());
        }

        /// <summary>
        /// Removes the receiver from every pending request, drops intraday entries left with no
        /// receivers and the end-of-day entry when its removal returns true, clearing
        /// _currentHistoryData if it was dropped. Returns true when no history request remains.
        /// </summary>
        private bool RemoveNotReceivedHistory(UnSubscribeParams unsubscribeParams)
        {
            foreach(var hd in _historyDataIntra)
            {
                hd.RemoveSubscriocion(unsubscribeParams.DataReceiver);
            }

            _historyDataIntra.RemoveAll(element =>
            {
                if (element.DataReceiverCount == 0)
                {
                    if (element == _currentHistoryData)
                    {
                        _currentHistoryData = null;
                    }

                    return true;
                }

                return false;
            });

            // dla d1
            if(_historyDataEod != null)
            {
                if(_historyDataEod.RemoveSubscriocion(unsubscribeParams.DataReceiver))
                {
                    if(_historyDataEod == _currentHistoryData)
                    {
                        _currentHistoryData = null;
                    }

                    _historyDataEod = null;
                }
            }

            return _historyDataIntra.Count == 0 && _historyDataEod == null;
        }

        /// <summary>
        /// Loads cached operations from file on first use, else starts with an empty object. On a
        /// version mismatch with Properties the receiver is queued and a request is returned only
        /// the first time. With matching nonzero versions, a null receiver delivers to every queued
        /// receiver, while a given receiver is served only if newly added. Returns null unless a
        /// request is needed.
        /// </summary>
        internal byte[] CheckHistoryOperation(IDataReceiver dataReceiver)
        {
            if (_dataOperations == null && !LoadOperationFromFile())
            {
                _dataOperations = new DataOperations();
            }

            if (_dataOperations.Version != Properties.HistoryOperationsVersion)
            {
                if (dataReceiver != null)
                {
                    _historyOperationsReceiver.Add(dataReceiver);
                }

                if (!_sendHistoryOperationRequest)
                {
                    _sendHistoryOperationRequest = true;
                    return SendMessageHelper.FormatSubscribeOperation(Symbol);
                }
            }
            else if(_dataOperations.Version !=0)
            {
                bool sendOperationObject;
                if(dataReceiver == null)
                {
                    sendOperationObject = _historyOperationsReceiver.Count > 0;
                }
                else
                {
                    sendOperationObject = _historyOperationsReceiver.Add(dataReceiver);
                }

                if (sendOperationObject)
                {
                    var currentOperationObject = _dataOperations;

                    // An object not usable for the session date is replaced by a derived one for
                    // delivery; the field keeps the stored object.
                    if (!currentOperationObject.CanBeUse(_sessionDate))
                    {
                        currentOperationObject = currentOperationObject.PrepareOperationThatCanBeUse(_sessionDate, false);
                    }

                    if(dataReceiver == null)
                    {
                        foreach (var receiver in _historyOperationsReceiver)
                        {
                            receiver.OnDataOperations(currentOperationObject);
                        }
                    }
                    else
                    {
                        dataReceiver.OnDataOperations(currentOperationObject);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Zapisuje dane operacji na dzi
        /// </summary>
        private void SaveOperationToFile()
        {
            // Write failures are swallowed, so delivery in OnMessageOP continues.
            try
            {
                string fileName = DataOperations.PrepareFileName(Symbol);
                Serializator.Serialize(_operationSubFolder, fileName, _dataOperations);
            }
            catch (Exception)
            {
            }
        }

        private bool LoadOperationFromFile()
        {
            try
            {
                // Reset first so a missing or unreadable file reports false; any exception counts
                // as not loaded.
                _dataOperations = null;
                string fileName = DataOperations.PrepareFileName(Symbol);
                if (Serializator.FileExist(
                    System.IO.Path.Combine(_operationSubFolder, fileName)))
                {
                    _dataOperations = Serializator.Deserialize<DataOperations>(
                        _operationSubFolder, fileName);
                }
            }
            catch (Exception)
            {
            }

            return _dataOperations != null;
        }

        internal bool RemoveDataOperationSubscription(IDataReceiver dataReceiver)
        {
            _historyOperationsReceiver.Remove(dataReceiver);
            // True when no receiver waits for operations any more.
            return _historyOperationsReceiver.Count == 0;
        }

        internal void OnMessageOP(DataOperations dataOperation)
        {
            // Replaces and saves the operations, then delivers a usable version to every queued
            // receiver; receivers stay queued for later updates.
            _dataOperations = dataOperation;
            SaveOperationToFile();
            var currentOperationObject = _dataOperations;

            if (!currentOperationObject.CanBeUse(_sessionDate))
            {
                currentOperationObject = currentOperationObject.PrepareOperationThatCanBeUse(_sessionDate, false);
            }

            foreach(var receiver in _historyOperationsReceiver)
            {
                receiver.OnDataOperations(currentOperationObject);
            }
        }

        /// <summary>
        /// Receives the next history request bytes, or null when none is pending.
        /// </summary>
        public delegate void SubscribeHistoryDelegate(byte[] dataToSend);
    }
}

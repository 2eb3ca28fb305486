/*
 * Routes market data to the data receivers registered per symbol code, with one lock guarding all
 * shared state. Registration creates or extends a ReceiversData entry and pushes the current
 * snapshot to the new receiver; removing the last receiver drops the entry. Each data message is
 * split per instrument: sync markers, current-state blocks, offer lines and trades are parsed into
 * the entry, and each receiver is then told only what changed. While synchronization is in
 * progress, trades go to the synchronization processor instead of being delivered as records.
 * History, session changes and data operations are forwarded to the receivers of the matching
 * symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElteVex;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.Interfaces;
using WasClient.ConnectionEngine.WasHistoryEvent;
using WasClient.ConnectionEngine.WasProviderEvent;
using WasClient.ConnectionModels.Messages.Received;
using WasClient.ConnectionModels.Messages.Received.Objects;
using WasClient.Interfaces;
using WasClient.Receivers;

namespace WasClient
{
	class WasReceiverManager: IReceiverManager
	{
		/// <summary>
		/// Lets the per-trade callback pass the record on by reference to
		/// SynchronizationProcessor.ProcessRecord before storing it.
		/// </summary>
		delegate void ActionRef<T>(ref T item);

		readonly ISymbolsManager _symbolPropertiesSource;

		/// <summary>
		/// Guards _symbolReceivers and every ReceiversData in it. Each public method takes this
		/// lock, and receiver callbacks run while it is held.
		/// </summary>
		readonly object _receiverSync = new object();
		/// <summary>
		/// Keyed by WAS code. ParseHistoryMessage looks entries up as market:isin, and
		/// SendSessionDateToReceivers matches keys by string prefix.
		/// </summary>
		readonly Dictionary<string, ReceiversData> _symbolReceivers = new Dictionary<string, ReceiversData>();

		public WasReceiverManager(ISymbolsManager symbolsManager)
		{
			_symbolPropertiesSource = symbolsManager;
		}

		/// <summary>
		/// Registers the receiver when IsActive is set and unregisters it otherwise. Returns false
		/// when an active registration finds no market time, or when removing the last receiver
		/// drops the symbol. Every other path returns true, including unregistering an unknown
		/// symbol.
		/// </summary>
		public bool ParseDataReceiverEvent(WasProviderRegisterDataReceiverArgs args, IMarketManager marketManager)
		{
			// Left at default(DateTime) for unregistration, which never reads it.
			DateTime sessionTime = new DateTime();

			string qmlxcode = marketManager.GetMarketCode(args.SymbolData.Market);
			
			if (args.IsActive)
			{
				var time = marketManager.GetMarketTime(qmlxcode);
				if (time == null)
					return false;
				else
					sessionTime = (DateTime)time;
			}

			string wasCode = WasHelper.ConvertSymbolToWasCode(qmlxcode, args.SymbolData);
			var symbolProperties = _symbolPropertiesSource.FindSymbolProperties(wasCode);
			// The properties are required only for activation. The check throws before the lock is
			// taken, so nothing is registered on failure.
			if (args.IsActive && symbolProperties == null)
				throw new Exception("Rejestracja odbiorcy " + wasCode + " bez properties");
			
			lock (_receiverSync)
			{
				ReceiversData receivers;
				if (_symbolReceivers.TryGetValue(wasCode, out receivers))
				{
					if (args.IsActive)
					{
						// Receivers is a HashSet, so registering the same receiver twice keeps one
						// entry, but properties and the snapshot are still sent again.
						receivers.Receivers.Add(args.Receiver);
						args.Receiver.OnSymbolProperties(args.SymbolData, symbolProperties);

						// For an existing symbol, a receiver that asks for history gets no
						// snapshot here. A newly created symbol always sends the snapshot below.
						if (!args.NeedsHistory)
							InitializeCurrentData(receivers, sessionTime, args.Receiver);
					}
					else
					{
						receivers.Receivers.Remove(args.Receiver);
						if (receivers.Receivers.Count == 0)
						{
							_symbolReceivers.Remove(wasCode);
							return false;
						}
					}
				}
				else
				{
					if (args.IsActive)
					{
						// IsNoVolumeInMetadata is fixed here for the symbol's lifetime, because
						// ClearState does not touch it.
						var newReceivers = new ReceiversData(marketManager.IsNoVolumeInMetadata(qmlxcode, symbolProperties.Category.Value))
						{
							Receivers        = new HashSet<IDataReceiver> { args.Receiver },
							Synchronization  = new SynchronizationProcessor(sessionTime, symbolProperties),
							Operations       = new DataOperations()
						};

						// SetSynchronizationActive is called before any data for the symbol is
						// parsed.
						if (args.NeedsSync)
						{
							newReceivers.Synchronization.SetSynchronizationActive();
						}
						
						_symbolReceivers.Add(wasCode, newReceivers);
					
						args.Receiver.OnSymbolProperties(args.SymbolData, symbolProperties);
						InitializeCurrentData(newReceivers, sessionTime, args.Receiver);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the latest timestamp seen across all instruments in the message, taken from
		/// current-state times, delivered trades and the last trade applied to the state. Returns
		/// null if none of these carried a time.
		/// </summary>
		public DateTime? ParseDataMessage(Data message)
		{
			DateTime? latestTime = null;
			lock (_receiverSync)
			{
				foreach (var item in message.Instruments)
				{
					ReceiversData receivers;
					// Instruments with no registered receivers are skipped entirely.
					if (!_symbolReceivers.TryGetValue(item.Key, out receivers))
						continue;

					DateTime? instrumentResult = null;

					/* sync data */
					bool syncCompleted = HandlePreparsedSynchronizationData(item.Value, receivers);
					
					/* trades */
					var syncInProgress = receivers.Synchronization.SyncInProgress;

					// The list is built only outside synchronization. The trade callback fills it
					// and the receiver loop replays it, and both run only when syncInProgress is
					// false.
					var recordList = syncInProgress
					                 	? null
					                 	: new List<Record>(item.Value.trades?.Length ?? 0);

					// Current state and offers are parsed whether or not synchronization is
					// running. Times from the current-state blocks also feed instrumentResult.
					bool currentStateUpdated = ParseCurrentState(item.Value, receivers.IsNoVolumeInMetadata, ref receivers.CurrentState, ref instrumentResult);
					bool offersLinesUpdated = ParseOffers(item.Value, ref receivers.Offers);
					bool lastTransactionUpdated = false;
					if (syncInProgress)
					{
						ParseSynchronization(item.Value, receivers.Synchronization);
					}
					else
					{
						// Only trades numbered at or above FirstRecordId become records for
						// receivers. Older trades still advance RecentRecord and Transactions
						// inside ParseTransactions.
						lastTransactionUpdated = ParseTransactions(item.Value, ref receivers.RecentRecord, ref receivers.Transactions, 
						                                           delegate(ref Record rec)
						                                           	{
						                                           		if (rec.TransactionNumber >= receivers.Synchronization.FirstRecordId)
						                                           		{
						                                           			receivers.Synchronization.ProcessRecord(ref rec);
						                                           			recordList.Add(rec);
						                                           			if (rec.Time != null && (instrumentResult == null || rec.Time > instrumentResult))
						                                           				instrumentResult = rec.Time.Value;
						                                           		}
						                                           	});
					}

					/* last transaction series update */
					bool syncUpdateState = syncInProgress && receivers.Synchronization.SyncCurrentData;
					DateTime? lastTransactionTimestamp = null;
					// A new latest transaction without any current-state block in the message
					// falls back to the message's last trade for price, volume and time.
					if (lastTransactionUpdated && !currentStateUpdated)
					{
						currentStateUpdated = ParseLastTransaction(item.Value, ref receivers.CurrentState, ref lastTransactionTimestamp);
					}
					else if (!lastTransactionUpdated && syncUpdateState)
					{
						// During synchronization with SyncCurrentData set, the transaction series
						// is rebuilt from the tail of the synchronized data instead.
						lastTransactionUpdated = GetLastTransactionsFromSynchronization(receivers.Synchronization, ref receivers.Transactions);
						if (!currentStateUpdated)
						{
							// tu ustawiamy current state na podstawie ostatnich danych w synchronizacji
							currentStateUpdated = ParseLastTransaction(item.Value, ref receivers.CurrentState, ref lastTransactionTimestamp);
						}
					}

					// Each receiver gets only the parts flagged as changed. Synchronization is
					// sent when an empty-sync marker just completed or while SyncCurrentData
					// holds. Otherwise, outside synchronization, the collected records are
					// replayed in order.
					foreach (var dataReceiver in receivers.Receivers)
					{
						if (currentStateUpdated)
							dataReceiver.OnCurrentState(ref receivers.CurrentState);
						if (offersLinesUpdated)
							dataReceiver.OnOffersLine(ref receivers.Offers);
						if (lastTransactionUpdated)
							dataReceiver.OnLastTransaction(receivers.Transactions.Transaction);
						if (syncCompleted)
							dataReceiver.OnSynchroniaztion(receivers.Synchronization.Synchronization);
						else if (syncUpdateState)
							dataReceiver.OnSynchroniaztion(receivers.Synchronization.Synchronization);
						else if (!syncInProgress)
						{
							// recordList is non-null here, because it is always built when
							// syncInProgress is false.
							for (int i = 0; i < recordList.Count; i++)
							{
								// A List<T> indexer result cannot be passed by ref, so the element
								// goes through a local.
								var record = recordList[i];
								dataReceiver.OnRecord(ref record);
							}
						}
					}

					// Keeps the maximum of the per-instrument times across the whole message.
					if (instrumentResult != null && (latestTime == null || instrumentResult > latestTime))
						latestTime = instrumentResult;
					if (lastTransactionTimestamp != null && (latestTime == null || lastTransactionTimestamp > latestTime))
						latestTime = lastTransactionTimestamp;
				}

				return latestTime;
			}
		}

		/// <summary>
		/// Builds one History object and hands the same instance to every receiver of the symbol.
		/// Without aggregator parameters, the object is filled from the response header's date and
		/// interval data.
		/// </summary>
		public void ParseHistoryMessage(WasHistoryResponseEventArgs args)
		{
			ElteVex.Containers.History history;
			ElteVex.Provider.Aggregator.AggregatorParams aggParams = args.Data;
			if (aggParams == null)
			{
				history = new ElteVex.Containers.History();
				history.UpdateDates(args.Header.Date);
				((HistoryBase)history).IntervalData = History.HistoryDefines.IdDataToIntervalData(args.Header);
			}
			else
			{
				history = new ElteVex.Containers.History(aggParams);
			}

			// The lookup succeeds only if market:isin equals the code the receivers were
			// registered under; otherwise the history is dropped.
			string symbol = args.Header.Market + ":" + args.Header.Isin;
			lock (_receiverSync)
			{
				ReceiversData receivers;
				if (_symbolReceivers.TryGetValue(symbol, out receivers))
				{
					foreach (IDataReceiver receiver in receivers.Receivers)
					{
						receiver.OnHistory(history);
					}
				}
			}
		}

		public string[] GetReceivedInstrumentsList()
		{
			lock (_receiverSync)
			{
				// Returns a copy of the keys, taken under the lock, so callers can iterate it
				// freely.
				return _symbolReceivers.Keys.ToArray();
			}
		}

		/// <summary>
		/// Activates synchronization for the symbol before reading FirstRecordId. Returns 0 for an
		/// unregistered symbol.
		/// </summary>
		public int GetLastRecordIndex(string symbolCode)
		{
			lock (_receiverSync)
			{
				ReceiversData receivers;
				if (_symbolReceivers.TryGetValue(symbolCode, out receivers))
				{
					receivers.Synchronization.SetSynchronizationActive();
					return receivers.Synchronization.FirstRecordId;
				}
			}

			return 0;
		}

		/// <summary>
		/// For each symbol whose key starts with marketCode, tells its receivers about the new
		/// session, then resets the symbol's state with freshly looked-up properties.
		/// </summary>
		void IReceiverManager.SendSessionDateToReceivers(string marketCode, DateTime sessionDate)
		{
			lock (_receiverSync)
			{
				var symbolsInMarket = _symbolReceivers.Where(item => item.Key.StartsWith(marketCode));
				foreach (var symbolData in symbolsInMarket)
				{
					var symbolProperties = _symbolPropertiesSource.FindSymbolProperties(symbolData.Key);
					if (symbolProperties == null)
						throw new Exception("Nowa data sesji odbiorcy " + symbolData.Key + " bez properties");

					// przed czyszczeniem musimy odpytać czy jesteśmy w trakcie ściągania historii
					bool syncActive = symbolData.Value.Synchronization.SyncActive;

					foreach (var receiver in symbolData.Value.Receivers)
						receiver.OnSessionChanged(sessionDate);

					symbolData.Value.ClearState(sessionDate, symbolProperties);

					// ClearState builds a new SynchronizationProcessor, so an active
					// synchronization has to be switched on again on the new instance.
					if (syncActive)
						symbolData.Value.Synchronization.SetSynchronizationActive();
				}
			}
		}

		/// <summary>
		/// Stores and forwards the operations only when their Version differs from the stored one,
		/// so a repeated delivery of the same version is ignored.
		/// </summary>
		public void SendOperationsToReceivers(string symbolCode, DataOperations operations)
		{
			lock (_receiverSync)
			{
				ReceiversData receiverData;
				if (_symbolReceivers.TryGetValue(symbolCode, out receiverData)
					&& receiverData.Operations.Version != operations.Version)
				{
					receiverData.Operations = operations;

					foreach (var dataReceiver in receiverData.Receivers)
					{
						dataReceiver.OnDataOperations(operations);
					}
				}
			}
		}

		/// <summary>
		/// A lastTradeNo of 0 or more sets the processor's last record and clears the empty flag. A
		/// value of -1 with no synchronized data marks the symbol empty and reports completion only
		/// on the first such message. Example: markers -1, -1, 5, -1 give true, false, false, true.
		/// Null and values below -1 change nothing.
		/// </summary>
		bool HandlePreparsedSynchronizationData(InstrumentData instrumentData, ReceiversData receivers)
		{
			bool syncCompleted = false;
			if (instrumentData.lastTradeNo != null)
			{
				if (instrumentData.lastTradeNo.Value > -1)
				{
					receivers.Synchronization.SetLastRecord(instrumentData.lastTradeNo.Value);
					receivers.EmptySynchronizationState = false;
				}
				else if (instrumentData.lastTradeNo.Value == -1 && !receivers.Synchronization.Synchronization.HasData)
				{
					if (!receivers.EmptySynchronizationState)
						syncCompleted = true;
					receivers.EmptySynchronizationState = true;
				}
			}

			return syncCompleted;
		}

		/// <summary>
		/// Sends a newly registered receiver the current snapshot. The session and current state
		/// are always sent; offers, last transaction, synchronization and operations are sent only
		/// when present.
		/// </summary>
		void InitializeCurrentData(ReceiversData receiverData, DateTime sessionTime, IDataReceiver currentReceiver)
		{
			currentReceiver.OnSessionChanged(sessionTime);
			currentReceiver.OnCurrentState(ref receiverData.CurrentState);
			if (receiverData.Offers.HasData)
				currentReceiver.OnOffersLine(ref receiverData.Offers);
			if (receiverData.Transactions.Transaction != null)
				currentReceiver.OnLastTransaction(receiverData.Transactions.Transaction);
			if (receiverData.Synchronization.SyncCurrentData || receiverData.EmptySynchronizationState)
				currentReceiver.OnSynchroniaztion(receiverData.Synchronization.Synchronization);
			if (receiverData.Operations.Count != 0)
				currentReceiver.OnDataOperations(receiverData.Operations);
		}

		/// <summary>
		/// Copies each present field of the three optional blocks into the state. Returns true
		/// whenever any block is present, even if none of its fields is set. A status arriving
		/// without any block is not applied, because the early return comes before the status
		/// check.
		/// </summary>
		bool ParseCurrentState(InstrumentData data, bool isNoVolumeInMetadata, ref CurrentState state, ref DateTime? latestTime)
		{
			if (data.data1 == null && data.data2 == null && data.data3 == null)
			{
				return false;
			}

			if (data.data1 != null)
			{
				if (data.data1.StaticMaxCollars.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.StaticMaxCollars, data.data1.StaticMaxCollars.Value, false);
				}
				if (data.data1.StaticMinCollars.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.StaticMinCollars, data.data1.StaticMinCollars.Value, false);
				}
				if (data.data1.DynamicMaxCollars.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.DynamicMaxCollars, data.data1.DynamicMaxCollars.Value, false);
				}
				if (data.data1.DynamicMinCollars.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.DynamicMinCollars, data.data1.DynamicMinCollars.Value, false);
				}
				if (data.data1.DailyOpen.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.Open, data.data1.DailyOpen.Value, false);
				}
				if (data.data1.DailyClose.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.Close, data.data1.DailyClose.Value, false);
				}
				if (data.data1.ReferencePrice.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.ReferencePrice, data.data1.ReferencePrice.Value, false);
				}
				if (data.data1.SettlementsValue.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.SessionSettlementValue, data.data1.SettlementsValue.Value, false);
				}
			}

			if (data.data2 != null)
			{
				if (data.data2.TkoTwoTime.HasValue)
				{
					var time = data.data2.TkoTwoTime.Value.ToLocalTime();
					state.SetDateTime(time);

					if (latestTime == null || time > latestTime)
						latestTime = time;
				}

				if (data.data2.Tko.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.TransactionCount, data.data2.Tko.Value, false);
				}

				if (data.data2.Two.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.TransactionTurnover, data.data2.Two.Value, false);
				}
			}

			if (data.data3 != null)
			{
				// When both blocks carry a time, this price time is set last and so overrides
				// TkoTwoTime in the state.
				if (data.data3.PriceTime.HasValue)
				{
					var time = data.data3.PriceTime.Value.ToLocalTime();
					state.SetDateTime(time);

					if (latestTime == null || time > latestTime)
						latestTime = time;
				}
				if (data.data3.Price.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.ExchangeRate, data.data3.Price.Value, false);
				}
				// Volume falls back to TransactionTurnOver only when IsNoVolumeInMetadata was set
				// for the symbol at registration.
				if (data.data3.Volume.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.Volume, data.data3.Volume.Value, false);
				}
				else if (data.data3.TransactionTurnOver.HasValue && isNoVolumeInMetadata)
				{
					state.SetValue(CurrentState.CurrentStateField.Volume, data.data3.TransactionTurnOver.Value, false);
				}
				if (data.data3.TotalVolume.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.SessionVolume, data.data3.TotalVolume.Value, false);
				}
				if (data.data3.SessionTurnOver.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.SessionTurnover, data.data3.SessionTurnOver.Value, false);
				}
				if (data.data3.Lop.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.VolumeStep, data.data3.Lop.Value, false);
				}
				if (data.data3.DailyMax.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.DailyHigh, data.data3.DailyMax.Value, false);
				}
				if (data.data3.DailyMin.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.DailyLow, data.data3.DailyMin.Value, false);
				}
				if (data.data3.TransactionCount.HasValue)
				{
					state.SetValue(CurrentState.CurrentStateField.SessionTransactionCount, data.data3.TransactionCount.Value, false);
				}
			}

			if (!string.IsNullOrEmpty(data.status))
			{
				state.SetStatus(ElteVex.Enums.SymbolStatusHelper.TranslateStatus(data.status));
			}

			return true;
		}

		bool ParseOffers(InstrumentData data, ref OffersLines offers)
		{
			if (data.offers == null)
				return false;

			if (offers.OffersLine == null)
			{
				if (data.offers.GetOffersCount() <= 0)
				{
					offers.InitializeOffersLine(1);
					offers.InsertLine(new OffersLines.Line(), 0);
					return true;
				}
				else
					offers.InitializeOffersLine(data.offers.GetOffersCount());
			}

			int i;
			for (i = 0; i < data.offers.GetOffersCount(); i++)
			{
				offers.InsertLine(data.offers.GetLine(i), i);
			}
			offers.ResetLinesAtAfterPosition(i);
			return true;
		}

		/// <summary>
		/// Feeds each trade that has both a number and a time to the processor as a Record; the
		/// caller ignores the return value. Volume falls back to turnover, and a missing lop is
		/// passed as 0, unlike in ParseTransactions.
		/// </summary>
		bool ParseSynchronization(InstrumentData data, SynchronizationProcessor processor)
		{
			if (data.trades == null || data.trades.Length == 0)
				return false;

			foreach (InstrumentData.Trades_Impl trade in data.trades)
			{
				// Jeśli z jakichś przyczyn nie mamy numeru albo czasu transakcji to
				//	pomijamy ją
				if (trade.RecordNumber != null && trade.TransactionTime != null)
				{
					Record record = new Record();
					record.SetTransactionNumber(trade.RecordNumber.Value);
					record.SetTime(trade.TransactionTime?.ToLocalTime());
					record.SetValue(trade.TransactionPrice.GetValueOrDefault());
					record.SetVolume(trade.TransactionVolume == null ? trade.TransactionTurnover.GetValueOrDefault() : trade.TransactionVolume.GetValueOrDefault());
					record.SetLop(trade.TransactionLop.GetValueOrDefault());

					processor.ProcessRecord(ref record);
				}
			}
			return true;
		}

		/// <summary>
		/// Every trade with a number and time is passed to onRecord. A trade numbered above the
		/// last seen one also becomes the new RecentRecord and is appended to the series. Example:
		/// last 100, trades 99, 101, 103 add 101 and 103, leave the record at 103, and still pass
		/// 99 to onRecord. Returns true if any newer trade was found.
		/// </summary>
		bool ParseTransactions(InstrumentData data, ref Record record, ref LatestTransactions transactions, ActionRef<Record> onRecord)
		{
			if (data.trades == null || data.trades.Length == 0)
				return false;

			bool latestTransactionFound = false;
			foreach (InstrumentData.Trades_Impl trade in data.trades)
			{
				// Jeśli z jakichś przyczyn nie mamy numeru albo czasu transakcji to
				//	pomijamy ją
				if (trade.RecordNumber != null && trade.TransactionTime != null)
				{
					Record newRecord = new Record();
					newRecord.SetTransactionNumber(trade.RecordNumber.Value);
					newRecord.SetTime(trade.TransactionTime?.ToLocalTime());
					newRecord.SetValue(trade.TransactionPrice.GetValueOrDefault());
					newRecord.SetVolume(trade.TransactionVolume == null ? trade.TransactionTurnover.GetValueOrDefault() : trade.TransactionVolume.GetValueOrDefault());
					newRecord.SetLop(trade.TransactionLop);
					
					if (trade.RecordNumber > record.TransactionNumber)
					{
						latestTransactionFound = true;

						var transaction = new LatestTransactions.LastTransaction
						                  	{
												RecordTime = trade.TransactionTime == null ? new DateTime() : trade.TransactionTime.Value.ToLocalTime(),
						                  		Value = trade.TransactionPrice.GetValueOrDefault(),
						                  		Volume = trade.TransactionVolume == null ? trade.TransactionTurnover.GetValueOrDefault() : trade.TransactionVolume.GetValueOrDefault()
						                  	};
						transactions.AddTransaction(ref transaction);

						record = newRecord;
					}
					onRecord(ref newRecord);
				}
			}

			return latestTransactionFound;
		}

		/// <summary>
		/// Applies only the message's final trade to the state. Returns true even if that trade
		/// sets no field, and false for no trades or a null last element.
		/// </summary>
		bool ParseLastTransaction(InstrumentData data, ref CurrentState state, ref DateTime? latestTime)
		{
			if (data.trades == null || data.trades.Length == 0)
				return false;

			var last = data.trades.Last();
			if (last != null)
			{
				if (last.TransactionTime != null)
				{
					state.SetDateTime(last.TransactionTime.Value.ToLocalTime());
				}

				if (last.TransactionPrice != null)
				{
					state.SetValue(CurrentState.CurrentStateField.ExchangeRate, last.TransactionPrice.Value, false);
				}

				if (last.TransactionLop != null)
					state.SetValue(CurrentState.CurrentStateField.VolumeStep, last.TransactionLop.Value, false);

				if (last.TransactionVolume != null)
				{
					state.SetValue(CurrentState.CurrentStateField.Volume, last.TransactionVolume.Value, false);
				}
				else if (last.TransactionTurnover != null)
				{
					state.SetValue(CurrentState.CurrentStateField.Volume, last.TransactionTurnover.Value, false);
				}

				if (last.TransactionTime != null)
				{
					if (latestTime == null || last.TransactionTime.Value.ToLocalTime() > latestTime)
						latestTime = last.TransactionTime.Value.ToLocalTime();
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the series from at most the last five synchronized entries. Example: Size 12
		/// uses indexes 7 to 11, and Size 3 uses 0 to 2. A null Values or Volumes array yields 0.
		/// </summary>
		bool GetLastTransactionsFromSynchronization(SynchronizationProcessor receiversSynchronization, ref LatestTransactions receiversTransactions)
		{
			if (!receiversSynchronization.Synchronization.HasData)
				return false;

			receiversTransactions.ResetAllSeries();

			const int requestCount = 5;
			int firstRecord = Math.Max(0, receiversSynchronization.Synchronization.Size - requestCount);
			for (int i = firstRecord; i < receiversSynchronization.Synchronization.Size; i++)
			{
				var transaction
					= new LatestTransactions.LastTransaction
						{
							RecordTime = receiversSynchronization.Synchronization.Times[i],
							Value      = receiversSynchronization.Synchronization.Values?[i] ?? 0.0,
							Volume     = receiversSynchronization.Synchronization.Volumes?[i] ?? 0.0
						};
				receiversTransactions.AddTransaction(ref transaction);
			}

			return true;
		}
	}
}

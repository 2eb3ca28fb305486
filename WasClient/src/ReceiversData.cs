/*
 * Holds the per-symbol state that all receivers of one instrument share: the receiver set and the
 * current state, offers, recent transactions, synchronization and data operations. The receiver
 * manager fills and reads this state under its own lock.
 */
using System;
using System.Collections.Generic;
using ElteVex;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.Interfaces;
using ElteVex.Provider;
using WasClient.Receivers;

namespace WasClient
{
	class ReceiversData
	{
		public HashSet<IDataReceiver> Receivers;

		public bool EmptySynchronizationState;

		public CurrentState CurrentState;
		public OffersLines Offers;
		public LatestTransactions Transactions;
		public SynchronizationProcessor Synchronization;
		public DataOperations Operations;

		// Używane tej historii do sprawdzenia unikalności bieżącej transakcji
		public Record RecentRecord;
		public readonly bool IsNoVolumeInMetadata;

		public ReceiversData(bool isNoVolumeInMetadata)
		{
			IsNoVolumeInMetadata = isNoVolumeInMetadata;
			// Starting at int.MinValue lets the first incoming trade number compare greater in
			// ParseTransactions, so that trade becomes the latest transaction.
			RecentRecord.SetTransactionNumber(int.MinValue);
		}

		/// <summary>
		/// Replaces every container for a new session, but keeps Receivers, IsNoVolumeInMetadata
		/// and EmptySynchronizationState.
		/// </summary>
		public void ClearState(DateTime sessionDate, SymbolProperties symbolProperties)
		{
			CurrentState    = new CurrentState();
			Offers          = new OffersLines();
			Transactions    = new LatestTransactions();
			Synchronization = new SynchronizationProcessor(sessionDate, symbolProperties);
			Operations      = new DataOperations();

			RecentRecord.ResetAllSeries();
			RecentRecord.SetTransactionNumber(int.MinValue);
		}
	}
}

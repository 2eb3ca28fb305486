/*
 * Callbacks a subscriber gets for session changes, records, current state, offers, synchronization
 * and its steps, latest transactions, history, data operations and symbol properties. Records,
 * state and offers arrive by ref.
 */
namespace ElteVex.Interfaces
{
	using ElteVex.Containers;
	using ElteVex.DataOperations;
	using ElteVex.Provider;
	using System;

	public interface IDataReceiver
	{
		void OnSessionChanged(DateTime date);
		void OnRecord(ref Record record);
		void OnCurrentState(ref CurrentState currentState);
		void OnOffersLine(ref OffersLines offersLines);
		void OnSynchroniaztion(Synchronization synchronization);
		void OnSynchronizationStep(int step);
		void OnLastTransaction(LatestTransactions.LastTransaction[] transactions);
		void OnHistory(History history);
		void OnDataOperations(DataOperations historyOperations);
		void OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties);
	}
}

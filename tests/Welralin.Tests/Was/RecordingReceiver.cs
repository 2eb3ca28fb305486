/*
 * RecordingReceiver implements IDataReceiver and keeps only the latest symbol properties, last
 * price and history a provider delivers. Every other callback is a no-op. Tests poll the fields
 * from another thread with WasStandIn.WaitFor.
 */
using System;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.Interfaces;
using ElteVex.Provider;

namespace Welralin.Tests.Was
{
    // A data receiver that keeps the last state and history a provider gave it.
    public class RecordingReceiver : IDataReceiver
    {
        /// <summary>
        /// Volatile so that a polling test thread sees the reference set on the provider's thread.
        /// </summary>
        public volatile SymbolProperties Properties;
        /// <summary>
        /// A nullable double cannot be volatile, so this field is a plain field written from the
        /// callback.
        /// </summary>
        public double? Price;
        public volatile History History;

        public void OnSessionChanged(DateTime date) { }
        public void OnRecord(ref Record record) { }
        /// <summary>
        /// States without a value leave the last price in place, so Price only moves when a quote
        /// carries one.
        /// </summary>
        public void OnCurrentState(ref CurrentState currentState)
        {
            if (currentState.Value.HasValue)
            {
                Price = currentState.Value.Value;
            }
        }
        public void OnOffersLine(ref OffersLines offersLines) { }
        public void OnSynchroniaztion(Synchronization synchronization) { }
        public void OnSynchronizationStep(int step) { }
        public void OnLastTransaction(LatestTransactions.LastTransaction[] transactions) { }
        public void OnHistory(History history) { History = history; }
        public void OnDataOperations(DataOperations historyOperations) { }
        public void OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties) { Properties = symbolProperties; }
    }
}

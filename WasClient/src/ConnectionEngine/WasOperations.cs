/*
 * Keeps one entry per symbol code. Each entry starts an HTTP fetch of operations data when the
 * symbol is first subscribed or when its market reaches a newer session date. Parsed results go to
 * the receiver manager. SetupOperations should run before any subscribe call, because
 * GenerateOperationTask reads _targetUri with the null-forgiving operator. The dictionary and the
 * target settings are only touched under _wasOperationsLock. Each fetch continuation takes the
 * lock again to read the entry's current session date, but it delivers to the receivers outside
 * the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElteVex;
using ElteVex.DataOperations;
using ElteVex.Provider;
using WasClient.Interfaces;

namespace WasClient.ConnectionEngine
{
    internal class WasOperations : IOperationsManager
    {
        private readonly object _wasOperationsLock = new();
        private readonly IReceiverManager _receivers;
        private string _targetResourceKey = string.Empty;
        private readonly Dictionary<string, OperationsData> _operations = new();
        private Uri? _targetUri;
        
        public class OperationsData
        {
            public Symbol Symbol = null!;
            public Task PendingTask = Task.CompletedTask;
            public DateTime LastSessionDate = DateTime.MinValue;
            public Market Market;
        }

        public WasOperations(IReceiverManager manager)
        {
            _receivers = manager;
        }
        
        public void SetupOperations(Uri target, string key)
        {
            lock (_wasOperationsLock)
            {
                _targetUri = target;
                _targetResourceKey = key;
            }
        }
        
        public void SubscribeOperations(Symbol symbol, string symbolCode, Market market, DateTime sessionDate)
        {
            lock (_wasOperationsLock)
            {
                if (_operations.ContainsKey(symbolCode))
                {
                    var item = _operations[symbolCode]!;
                    // While a fetch for this symbol is still running, the call is ignored and its
                    // session date is not recorded.
                    if (!item.PendingTask.IsCompleted)
                    {
                        return;
                    }

                    // Only a strictly newer date triggers a refetch. Subscribing twice with the
                    // same date starts nothing the second time.
                    if (item.LastSessionDate < sessionDate)
                    {
                        item.LastSessionDate = sessionDate;
                        item.PendingTask = GenerateOperationTask(symbol, symbolCode, market);
                    }
                }
                else
                {
                    // A new symbol starts its first fetch at once, and the session date is stored
                    // alongside it.
                    _operations.Add(symbolCode, new OperationsData
                    {
                        PendingTask = GenerateOperationTask(symbol, symbolCode, market),
                        Symbol = symbol,
                        LastSessionDate = sessionDate,
                        Market = market
                    });
                }
            }
        }
        
        /// <summary>
        /// Refreshes every tracked symbol on the market whose stored date is older than
        /// sessionDate. This path does not check PendingTask, so a fetch that is still running
        /// keeps going and its result is still delivered.
        /// </summary>
        public void SubscribeOperationsOnSession(Market market, DateTime sessionDate)
        {
            lock (_wasOperationsLock)
            {
                foreach (var operation in _operations
                             .Where(operationData => operationData.Value.Symbol.IsOnMarket(market)))
                {
                    var item = operation.Value;
                    if (item.LastSessionDate >= sessionDate)
                    {
                        continue;
                    }
                    
                    item.LastSessionDate = sessionDate;
                    item.PendingTask = GenerateOperationTask(item.Symbol, operation.Key, item.Market);
                }
            }
        }
        
        public void UnsubscribeOperations(string symbolCode)
        {
            lock (_wasOperationsLock)
            {
                // After removal, any fetch still in flight for this code finds no entry in
                // OnReceivedOperationsData and its result is dropped.
                _operations.Remove(symbolCode);
            }
        }

        private Task GenerateOperationTask(Symbol symbol, string symbolCode, Market market)
        {
            // The continuation reads the fetch result as a pair of HTTP status and parsed response
            // body, and hands both to OnReceivedOperationsData together with the symbol that
            // started the fetch.
            return OperationsProvider
                .GetOperations(_targetUri!, _targetResourceKey, market, symbol.Isin)
                .ContinueWith(result =>
                {
                    OnReceivedOperationsData(symbol, symbolCode, result.Result.Item1, result.Result.Item2);
                });
        }

        private void OnReceivedOperationsData(Symbol processedSymbol, string symbolCode, System.Net.HttpStatusCode status, OperationsProvider.ResponseJson? response)
        {
            // only send data to receivers if data is correct
            if (status != System.Net.HttpStatusCode.OK)
            {
                return;
            }
            
            DataOperations? operations = null;

            // The entry's LastSessionDate is read at delivery time. If a newer session arrived
            // while the fetch ran, the data is checked against that newer date.
            lock (_wasOperationsLock)
            {
                if (_operations.TryGetValue(symbolCode, out var value))
                {
                    DataOperations? responseOperations = ParseOperations(response);
                    if (responseOperations != null)
                    {
                        // Data that CanBeUse rejects for the stored date is passed through
                        // PrepareOperationThatCanBeUse instead of being discarded.
                        operations = responseOperations.CanBeUse(value.LastSessionDate)
                            ? responseOperations
                            : responseOperations.PrepareOperationThatCanBeUse(value.LastSessionDate, true);
                    }
                }
            }

            // Receivers are called after the lock is released, so their handlers never run while
            // _wasOperationsLock is held.
            if (operations != null)
            {
                _receivers.SendOperationsToReceivers(symbolCode, operations);
            }
        }

        private DataOperations? ParseOperations(OperationsProvider.ResponseJson? response)
        {
            // Only the first element of data is read. A null response, an empty array, or missing
            // attributes or operations yields null, and nothing is sent.
            if (response == null || response.data.Length <= 0 || response.data[0].attributes == null ||
                response.data[0].attributes!.operations == null)
            {
                // data not set
                return null;
            }

            DataOperations operations = new DataOperations();
            operations.Parse(response.data[0].attributes!.operations);
            return operations;
        }
    }
}

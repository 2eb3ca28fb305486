/*
 * Holds the provider's instrument list in memory, sorted by CodeComparer so that codes can be
 * found by binary search. It also keeps a SymbolId index rebuilt from that list and a separate
 * store of SymbolProperties by code. AddSymbolsFromWasMessage replaces or merges the list and
 * rebuilds the index, and GetSymbolFromCode and UpdateSymbolInfo depend on its sort order. All
 * shared state is read and written under _symbolsSync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElteVex;
using ElteVex.Provider;
using WasClient.ConnectionModels.Messages.Received.Objects;

namespace WasClient
{
    internal class WasSymbolsManager : Interfaces.ISymbolsManager
    {
        internal class CodeComparer : IComparer<Symbol>
        {
            /// <summary>
            /// Orders symbols by Isin using the invariant culture, then by Market's own Compare. A
            /// null on either side compares as equal.
            /// </summary>
            public int Compare(Symbol left, Symbol right)
            {
                if (left == null || right == null)
                {
                    return 0;
                }
                int res = string.Compare(left.Isin, right.Isin, CultureInfo.InvariantCulture, CompareOptions.None);
                if (res != 0)
                {
                    return res;
                }
                return left.Market.Compare(right.Market);
            }
        }

        private readonly object _symbolsSync = new object();
        /// <summary>
        /// Kept sorted by CodeComparer after every change, which the BinarySearch calls below
        /// require.
        /// </summary>
        private List<Symbol> _symbols = new List<Symbol>();
        private readonly Dictionary<string, SymbolProperties> _symbolsProperties = new Dictionary<string, SymbolProperties>();
        private readonly Dictionary<SymbolId, Symbol> _symbolId2Symbols = new Dictionary<SymbolId, Symbol>();

        public List<Symbol> Symbols
        {
            get
            {
                lock (_symbolsSync)
                {
                    // Returns a copy, so callers can iterate without holding the lock.
                    return new List<Symbol>(_symbols);
                }
            }
        }

        public bool HasSymbols
        {
            get
            {
                lock (_symbolsSync)
                {
                    return _symbols.Count > 0;
                }
            }
        }

        public void AddSymbolsFromWasMessage(InstrumentList list, Interfaces.IMarketManager markets, bool mergeExistingSymbols )
        {
            if (list.instrumentList == null || list.instrumentList.Count == 0)
            {
                return;
            }
            List<Symbol> newSymbols = new List<Symbol>() { Capacity = list.instrumentList.Count };
            foreach (var item in list.instrumentList)
            {
                // Conversion runs before the lock is taken; only the swap and reindexing hold it.
                newSymbols.Add(WasHelper.GetSymbolFromInstrumentObj(item.Value, markets));
            }

            lock (_symbolsSync)
            {
                if (mergeExistingSymbols)
                {
                    // Union keeps the existing symbols first and drops new ones equal to them by
                    // Symbol's own equality. The result is re-sorted below.
                    _symbols = _symbols.Union(newSymbols).ToList();
                }
                else
                {
                    _symbols = newSymbols;
                }

                _symbols.Sort(new CodeComparer());

                _symbolId2Symbols.Clear();
                // Each SymbolId must be unique in the list, since Dictionary.Add throws on a
                // repeated key.
                _symbols.ForEach(item => _symbolId2Symbols.Add(item.SymbolId, item));
            }
        }

        public Symbol GetSymbolFromCode(string code)
        {
            var split = code.Split(':');
            // The code must split on ':' into exactly two parts; any other count throws
            // ArgumentException.
            if (split.Length != 2)
            {
                throw new ArgumentException("zly kod instrumentu", "code");
            }

            lock (_symbolsSync)
            {
                // The probe Symbol is built from the two parts and matched by CodeComparer, so
                // only its Isin and Market take part in the search. A miss gives a negative index
                // and returns null.
                var requested = new Symbol(AvailableProviders.ProviderCode.Was, string.Empty, string.Empty, new Market(split[0]), split[1]);
                int foundIndex = _symbols.BinarySearch(requested, new CodeComparer());
                return foundIndex < 0 ? null : _symbols[foundIndex];
            }
        }

        public void UpdateSymbolInfo(Symbol newSymbol)
        {
            lock (_symbolsSync)
            {
                // The match is found by CodeComparer, so the replacement compares equal to the old
                // entry and the list stays sorted. The old SymbolId is removed first because the
                // new symbol may carry a different one. A symbol not in the list is ignored.
                int foundIndex = _symbols.BinarySearch(newSymbol, new CodeComparer());
                if (foundIndex >= 0)
                {
                    _symbolId2Symbols.Remove(_symbols[foundIndex].SymbolId);
                    _symbols[foundIndex] = newSymbol;
                    _symbolId2Symbols[newSymbol.SymbolId] = newSymbol;
                }
            }
        }

        public void UpdateSymbolProperties(string code, SymbolProperties properties)
        {
            lock (_symbolsSync)
            {
                // Overwrites any earlier properties for the code and does not touch the sorted
                // list or the SymbolId index.
                _symbolsProperties[code] = properties;
            }
        }

        public Symbol FindBySymbolId(SymbolId symbolId)
        {
            Symbol found;
            lock (_symbolsSync)
            {
                return _symbolId2Symbols.TryGetValue(symbolId, out found) ? found : null;
            }
        }

        SymbolProperties Interfaces.ISymbolsManager.FindSymbolProperties(string code)
        {
            lock (_symbolsSync)
            {
                SymbolProperties properties;
                return _symbolsProperties.TryGetValue(code, out properties) ? properties : null;
            }
        }
    }
}

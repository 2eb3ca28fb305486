/*
 * Keeps the symbol list and lookups by Symbol, SymbolId, short name and ISIN. Symbols arrive in
 * two steps: Prepare clears a staging list, AddNewSymbol fills it, and CommitAsset either replaces
 * the live dictionaries with it or discards it. The list id follows the same pattern, moving from
 * receiving to received in CommidReceivedSymbolsList.
 */
using System.Collections.Generic;
using ElteVex;
using ElteVex.Provider;
using System.Linq;

namespace RSQLClient
{
    class SymbolsManager
    {
        /// <summary>
        /// Staging list; nothing in it is visible to lookups until CommitAsset(true).
        /// </summary>
        readonly List<KeyValuePair<Symbol, SymbolProperties>> _tempData = new List<KeyValuePair<Symbol, SymbolProperties>>();
        readonly Dictionary<Symbol, SymbolProperties> _symbolData = new Dictionary<Symbol, SymbolProperties>();
        readonly Dictionary<SymbolId, Symbol> _symbolId2Symbol = new Dictionary<SymbolId, Symbol>();
        readonly HashSet<Market> _markets = new HashSet<Market>();

        string _receivingSymbolsListId = string.Empty;
        string _receivedSymbolsListId = string.Empty;

        /// <summary>
        /// A new list is built on each call, so callers can't change the dictionary through it.
        /// </summary>
        public List<Symbol> Symbols => new List<Symbol>(_symbolData.Keys);

        public HashSet<Market> Markets => _markets;

        public int SymbolsCount => _symbolData.Count;

        public string ReceivedSymbolsListId => _receivedSymbolsListId;

        public void Prepare(int symbolsCount, string receivingSymbolsListId)
        {
            _tempData.Clear();

            if (symbolsCount > 0)
            {
                // Capacity is preset only for a positive count.
                _tempData.Capacity = symbolsCount;
            }

            _receivingSymbolsListId = receivingSymbolsListId;
        }

        public void AddNewSymbol(Symbol newSymbol, SymbolProperties newSymbolProperties)
        {
            _tempData.Add(new KeyValuePair<Symbol, SymbolProperties>(newSymbol, newSymbolProperties));
        }

        public void CommitAsset(bool deleteOldSymbolList)
        {
            if (deleteOldSymbolList)
            {
                // Old symbols are replaced wholesale; a duplicate Symbol or SymbolId in the staged
                // list makes Dictionary.Add throw. Markets are only added here, so the set keeps
                // those of earlier lists.
                _symbolData.Clear();
                _symbolId2Symbol.Clear();
                _tempData.ForEach(kvp =>
                {
                    Symbol symbol = kvp.Key;
                    _symbolData.Add(symbol, kvp.Value);
                    _symbolId2Symbol.Add(symbol.SymbolId, symbol);
                    _markets.Add(kvp.Key.Market);
                });
            }

            _tempData.Clear();
        }

        public void CommidReceivedSymbolsList()
        {
            _receivedSymbolsListId = _receivingSymbolsListId;
            _receivingSymbolsListId = string.Empty;
        }

        public Symbol FindbyShortName(string name)
        {
            // Linear scan returning the first match, or null.
            return _symbolData.Keys.FirstOrDefault(s => s.ShortName == name);
        }

        public Symbol FindByIsin(string isin)
        {
            return _symbolData.Keys.FirstOrDefault(s => s.Isin == isin);
        }

        public Symbol FindBySymbolId(SymbolId symbolId)
        {
            Symbol toReturn;
            // Direct dictionary lookup; null when the id is unknown.
            if (!_symbolId2Symbol.TryGetValue(symbolId, out toReturn))
            {
                return null;
            }

            return toReturn;
        }

        public SymbolProperties FindProperties(Symbol symbol)
        {
            SymbolProperties toReturn;
            if (!_symbolData.TryGetValue(symbol, out toReturn))
            {
                return null;
            }

            return toReturn;
        }
    }
}

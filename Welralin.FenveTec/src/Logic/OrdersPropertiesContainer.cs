/*
 * Reference-counts subscriptions per symbol, matched with isEqualsSymbol, and caches each symbol's
 * properties once they arrive. RegisterSymbol calls onSubscribe only for the first registration of
 * a symbol. UnregisterSymbol calls onUnsubscribe when the count drops to zero, while Clear calls
 * it for every entry regardless of its count.
 */
using ElteVex.Provider;
using System;
using System.Collections.Generic;

namespace Welralin.FenveTec.Logic
{
    internal class OrdersPropertiesContainer
    {
        private readonly List<SubscriptionData> _subscriptions = new List<SubscriptionData>();

        public void Clear(Action<Symbol> onUnsubscribe)
        {
            foreach (var info in _subscriptions)
            {
                onUnsubscribe(info.Symbol);
            }

            _subscriptions.Clear();
        }

        /// <summary>
        /// Returns null both for a new symbol and for a repeat registration whose properties are
        /// still pending; callers then wait for InsertSymbolProperties.
        /// </summary>
        public SymbolProperties RegisterSymbol(Symbol symbol, Action<Symbol> onSubscribe)
        {
            var subscriptionData = _subscriptions.Find(x => x.Symbol.isEqualsSymbol(symbol));
            if (subscriptionData is not null)
            {
                subscriptionData.Counter++;
                if (subscriptionData.Properties is not null)
                {
                    return subscriptionData.Properties;
                }
            }
            else
            {
                _subscriptions.Add(new SubscriptionData()
                {
                    Counter = 1,
                    Symbol = symbol,
                    Properties = null
                });
                onSubscribe(symbol);
            }

            return null;
        }

        /// <summary>
        /// An unknown symbol is ignored, so extra unregister calls do nothing.
        /// </summary>
        public void UnregisterSymbol(Symbol symbol, Action<Symbol> onUnsubscribe)
        {
            var subscriptionData = _subscriptions.Find(x => x.Symbol.isEqualsSymbol(symbol));

            if (subscriptionData is not null)
            {
                if (--subscriptionData.Counter == 0)
                {
                    _subscriptions.Remove(subscriptionData);
                    onUnsubscribe(symbol);
                }
            }
        }

        /// <summary>
        /// Properties for a symbol that is not registered are dropped.
        /// </summary>
        public void InsertSymbolProperties(Symbol symbol, SymbolProperties properties)
        {
            var subscriptionData = _subscriptions.Find(x => x.Symbol.isEqualsSymbol(symbol));

            if (subscriptionData is not null)
            {
                subscriptionData.Properties = properties;
            }
        }

        private class SubscriptionData
        {
            public Symbol Symbol;
            public SymbolProperties Properties;
            /// <summary>
            /// Number of outstanding registrations; the entry is removed when it reaches zero.
            /// </summary>
            public int Counter;
        }
    }
}

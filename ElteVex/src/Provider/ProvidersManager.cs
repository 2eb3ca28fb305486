using System;
using System.Collections.Generic;

namespace ElteVex.Provider
{
    /// <summary>
    /// Registry of the running providers, one per provider code (aliased codes share one entry).
    /// It re-raises each registered provider's symbols event as ProviderReceivedSymbols.
    /// </summary>
    public class ProvidersManager
    {
        public delegate void ProviderReceivedSymbolsDelegate(ProviderBase provider);

        public static ProvidersManager Instance { get; } = new ProvidersManager();

        public event ProviderReceivedSymbolsDelegate ProviderReceivedSymbols;

        private readonly Dictionary<AvailableProviders.ProviderCode, ProviderBase> _providers = new Dictionary<AvailableProviders.ProviderCode, ProviderBase>();

        /// <summary>
        /// A provider registered under a code already in use replaces the earlier one.
        /// </summary>
        public void Register(ProviderBase provider)
        {
            lock (_providers)
            {
                if (_providers.TryGetValue(provider.ProviderCode, out ProviderBase old))
                {
                    old.SymbolsEventHandler -= OnProviderSymbols;
                }
                _providers[provider.ProviderCode] = provider;
                provider.SymbolsEventHandler += OnProviderSymbols;
            }
        }

        /// <summary>
        /// Null when no provider has that code.
        /// </summary>
        public ProviderBase Get(AvailableProviders.ProviderCode code)
        {
            lock (_providers)
            {
                _providers.TryGetValue(code, out ProviderBase provider);
                return provider;
            }
        }

        /// <summary>
        /// The first provider that serves the market, or null.
        /// </summary>
        public ProviderBase GetByMarket(Market market)
        {
            lock (_providers)
            {
                foreach (var provider in _providers.Values)
                {
                    if (provider.IsProvidedMarket(market))
                    {
                        return provider;
                    }
                }
            }
            return null;
        }

        private void OnProviderSymbols(object sender, EventArgs e)
        {
            ProviderReceivedSymbols?.Invoke((ProviderBase)sender);
        }
    }
}

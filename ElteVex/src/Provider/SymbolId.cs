/*
 * Identifies a symbol by provider code, market and Isin, with value equality over all three and a
 * hash computed once from their concatenated string forms.
 */
using ElteVex.Enums;

namespace ElteVex.Provider
{
    public class SymbolId
    {
        private int HashCode { get; }
        public AvailableProviders.ProviderCode ProviderCode { get; }
        public Market Market { get; }
        public string Isin { get; }

        public SymbolId(AvailableProviders.ProviderCode provider, Market market, string isin)
        {
            ProviderCode = provider;
            Market = market;
            Isin = isin;
            // Equal ids concatenate to the same string, so they share a hash.
            HashCode = (ProviderCode.ToString() + Market.ToString() + Isin).GetHashCode();
        }

        public override int GetHashCode()
        {
            return HashCode;
        }

        public override bool Equals(object someObject)
        {
            return (someObject is SymbolId other) && Equals(other);
        }

        public bool Equals(SymbolId other)
        {
            // Compares references here, since SymbolId defines no == operator.
            if (other == null)
            {
                return false;
            }
            return ProviderCode.Equals(other.ProviderCode)
                && Isin.Equals(other.Isin)
                && Market.Equals(other.Market);
        }
    }
}

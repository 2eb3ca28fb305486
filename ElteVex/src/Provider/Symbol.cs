using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

namespace ElteVex.Provider
{
    /// <summary>
    /// One instrument of a provider. Two symbols are equal when provider, market and ISIN match;
    /// when both have no ISIN the short name stands in for it. The parameterless constructor and
    /// IXSerializable are for the settings serializer only.
    /// </summary>
    public class Symbol : IXSerializable
    {
        public AvailableProviders.ProviderCode ProviderCode { get; private set; }
        public string ShortName { get; private set; }
        public string LongName { get; private set; }
        public Market Market { get; private set; }
        /// <summary>
        /// May be null (some RSQL instruments have none).
        /// </summary>
        public string Isin { get; private set; }

        public SymbolId SymbolId => new SymbolId(ProviderCode, Market, Isin);

        public Symbol()
        {
        }

        public Symbol(AvailableProviders.ProviderCode provider, string shortName, string longName, Market market, string isin)
        {
            ProviderCode = provider;
            ShortName = shortName;
            LongName = longName;
            Market = market;
            Isin = isin;
        }

        public bool IsOnMarket(Market market)
        {
            return Market != null && Market.Equals(market);
        }

        public bool isEqualsSymbol(Symbol symbol)
        {
            return Equals(symbol);
        }

        public bool Equals(Symbol other)
        {
            if (other == null)
            {
                return false;
            }
            if (ProviderCode != other.ProviderCode || !Equals(Market, other.Market))
            {
                return false;
            }
            if (Isin == null && other.Isin == null)
            {
                return ShortName == other.ShortName;
            }
            return Isin == other.Isin;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Symbol);
        }

        public override int GetHashCode()
        {
            // Same parts as Equals: the short name only counts when there is no ISIN.
            return System.HashCode.Combine(ProviderCode, Market, Isin ?? ShortName);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}, {2})", ShortName, Market, Isin);
        }

        void IXSerializable.Serialize(XNode node)
        {
            var serializer = new XSerializer(node);
            serializer.Serialize("ProviderCode", (int)ProviderCode);
            serializer.Serialize("ShortName", ShortName);
            serializer.Serialize("LongName", LongName);
            serializer.Serialize("Market", Market?.ShortName);
            serializer.Serialize("Isin", Isin);
        }

        void IXSerializable.Deserialize(XNode node)
        {
            var serializer = new XSerializer(node);
            ProviderCode = (AvailableProviders.ProviderCode)serializer.Deserialize<int>("ProviderCode", 0);
            ShortName = serializer.Deserialize<string>("ShortName", null);
            LongName = serializer.Deserialize<string>("LongName", null);
            string market = serializer.Deserialize<string>("Market", null);
            Market = market != null ? new Market(market) : null;
            Isin = serializer.Deserialize<string>("Isin", null);
        }
    }
}

/*
 * Extension helpers that classify markets and symbols by market short name, provider code and
 * market segment. Short-name matches are exact, case-sensitive string comparisons.
 */
using Welralin.CommonUi.DataObjects;
using ElteVex.Enums;

namespace ElteVex.Provider
{
    public static class SymbolsTools
    {
        /// <summary>
        /// Shared instance that IsFromGpw and CanSubscribeEod compare against.
        /// </summary>
        public static readonly Market GPWMarket = new Market("GPW");
        public static readonly Currency CurrencyPLN = Currency.FromCurrencyString("PLN");

        public static bool IsFromGpw(this Market market)
        {
            return GPWMarket.Equals(market);
        }

        /// <summary>
        /// True only for the listed short names; any other, including an unknown one, counts as not
        /// foreign.
        /// </summary>
        public static bool IsFromForeign(this Market market)
        {
            switch (market.ShortName)
            {
                case "XET":
                case "AMS":
                case "BRU":
                case "PAR":
                case "LSE":
                case "NSQ":
                case "NYS":
                case "SIX":
                case "TMX":
                case "NMKT":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Limit acts are turned off only for the "LSE" short name.
        /// </summary>
        public static bool EnableLimitAct(Market market)
        {
            return (market.ShortName != "LSE");
        }

        /// <summary>
        /// Cash and Fis segments always qualify, and Contracted qualifies except for the FW20
        /// symbol from the Sdm provider; every other segment does not.
        /// </summary>
        public static bool IsTransactionAsset(this Symbol asset, SymbolProperties properties)
        {
            switch (properties.MarketSegment.Value)
            {
                case MarketSegment.ValueMarket.Cash: return true;
                case MarketSegment.ValueMarket.Contracted:
                    {
                        if ((asset.ProviderCode == AvailableProviders.ProviderCode.Sdm) && (asset.ShortName == "FW20"))
                        {
                            return false;
                        }
                        return true;
                    }
                case MarketSegment.ValueMarket.Fis: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Counts Fis as cash alongside Cash.
        /// </summary>
        public static bool IsCashSegment(this SymbolProperties properties)
        {
            if (properties.MarketSegment.Value == MarketSegment.ValueMarket.Cash)
            {
                return true;
            }
            if (properties.MarketSegment.Value == MarketSegment.ValueMarket.Fis)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Symbols from any other provider always qualify; Sdm symbols qualify only when on
        /// GPWMarket.
        /// </summary>
        public static bool CanSubscribeEod(Symbol asset)
        {
            return (asset.ProviderCode != AvailableProviders.ProviderCode.Sdm) || asset.IsOnMarket(GPWMarket);
        }
    }
}

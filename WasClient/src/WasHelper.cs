using System;
using System.Globalization;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using Welralin.CommonUi.DataObjects;
using WasClient.ConnectionModels.Messages.Received.Objects;
using WasClient.Interfaces;

namespace WasClient
{
    /// <summary>
    /// Conversions between WAS instruments and the provider's symbols. A WAS instrument code is
    /// "MARKET:ISIN", the market code being the WAS source that lists the instrument.
    /// </summary>
    internal static class WasHelper
    {
        /// <summary>
        /// Depth of the offers book asked for in a subscription.
        /// </summary>
        private const int OffersLines = 5;

        public static string ConvertSymbolToWasCode(IMarketManager markets, Symbol symbol)
        {
            return ConvertSymbolToWasCode(markets.GetMarketCode(symbol.Market), symbol);
        }

        public static string ConvertSymbolToWasCode(string marketCode, Symbol symbol)
        {
            return marketCode + ":" + symbol.Isin;
        }

        /// <summary>
        /// Null when the instrument's source is not a known market.
        /// </summary>
        public static Symbol GetSymbolFromInstrumentObj(Instrument instrument, IMarketManager markets)
        {
            Market market = markets.GetMarket(instrument.source);
            return market == null ? null : new Symbol(AvailableProviders.ProviderCode.Was, instrument.ticker, instrument.name, market, instrument.isin);
        }

        /// <summary>
        /// The record series come from the source structure of the instrument's category. A
        /// missing precm falls back to prec, a missing multiplier to 1.
        /// </summary>
        public static SymbolProperties GetPropertiesFromInstrumentObj(Instrument instrument, IMarketManager markets)
        {
            AssetCategory category = AssetCategory.FromString(instrument.cat);
            int precision = instrument.prec ?? 2;
            return new SymbolProperties(markets.GetSeriesIds(instrument.source, category.Value),
                Currency.FromCurrencyString(instrument.curr),
                SymbolProperties.ParseTradingUnit(instrument.unit?.ToString()),
                instrument.StepId, instrument.seg, 0,
                precision, instrument.precm ?? precision, OffersLines,
                MarketSegment.FromString(instrument.seg), category, instrument.mult ?? 1);
        }

        /// <summary>
        /// ISO 8601 with up to microseconds, e.g. "2024-01-05T09:00:00.123456+01:00", as local
        /// time; a text without offset is taken as local already.
        /// </summary>
        public static DateTime ParseDateIso8601(string text)
        {
            return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).LocalDateTime;
        }
    }
}

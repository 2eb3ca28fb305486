/*
 * Checks NorsavanDataHelper against fixed inputs: sorting currencies with CurrencyCompareTo must
 * give PLN, USD, EUR, then JPY, and the market caption and value formatters must give the exact
 * strings asserted.
 */
using System.Collections.Generic;
using ElteVex;
using Welralin.CommonUi.DataObjects;
using Welralin.FenveTec.Logic;
using Xunit;

namespace Welralin.Tests.FenveTec
{
    public class NorsavanDataHelperTests
    {
        [Fact]
        public void CurrenciesSortByRankBeforeTheUnrankedOnes()
        {
            var list = new List<Currency>
            {
                new Currency(Currency.ValueType.EUR), new Currency(Currency.ValueType.PLN),
                new Currency(Currency.ValueType.USD), new Currency(Currency.ValueType.JPY),
            };
            // The input order differs from the expected one, so a comparison that left the list
            // unchanged would fail.
            list.Sort(NorsavanDataHelper.CurrencyCompareTo);

            Assert.Equal(new[] { "PLN", "USD", "EUR", "JPY" }, list.ConvertAll(c => c.ValueDesc));
        }

        [Fact]
        public void MarketCaptionShowsTheCurrencyOnlyWhenGiven()
        {
            var market = new Market("GPW");

            Assert.Equal("(GPW)", market.FormatMarketCurrency());
            // With a currency, "-PLN" follows the market name inside the parentheses; the
            // NoEllipsis form below drops the parentheses.
            Assert.Equal("(GPW-PLN)", market.FormatMarketCurrency(new Currency(Currency.ValueType.PLN)));
            Assert.Equal("GPW-PLN", NorsavanDataHelper.FormatMarketCurrencyNoEllipsis(market, new Currency(Currency.ValueType.PLN)));
            // A null value formats as "--", and an empty filter list gives an empty caption.
            Assert.Equal("--", ((double?)null).FormatValue(2, 2));
            Assert.Equal(string.Empty, new List<string>().FormatCaptionFilter());
        }
    }
}

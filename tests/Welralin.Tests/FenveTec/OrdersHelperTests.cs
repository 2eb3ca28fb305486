/*
 * Checks how OrdersHelper counts shares, where a sell is capped at the papers held and a buy is
 * not, and how it adds up offers in the order book.
 */
using ElteVex.Enums;
using Welralin.FenveTec.Logic;
using Xunit;

namespace Welralin.Tests.FenveTec
{
    public class OrdersHelperTests
    {
        [Fact]
        public void SellIsCappedAtTheHoldingsAndBuyIsNot()
        {
            var held = new WalletPaperCount { PaperQty = 300 };

            // A sell takes the smaller of the 500 asked and the 300 held, and gets 0 when no
            // holdings are passed; the maximum for a buy is int.MaxValue.
            Assert.Equal(300, OrdersHelper.CalculateShareOrderValue(OrderSide.SideValue.Sell, 500, null, held));
            Assert.Equal(200, OrdersHelper.CalculateShareOrderValue(OrderSide.SideValue.Sell, 200, null, held));
            Assert.Equal(500, OrdersHelper.CalculateShareOrderValue(OrderSide.SideValue.Buy, 500, null, held));
            Assert.Equal(0, OrdersHelper.CalculateShareOrderValue(OrderSide.SideValue.Sell, 500, null)); // nothing held
            Assert.Equal(300, OrdersHelper.CalculateMaxCount(OrderSide.SideValue.Sell, null, held));
            Assert.Equal(int.MaxValue, OrdersHelper.CalculateMaxCount(OrderSide.SideValue.Buy, null, held));
        }

        [Fact]
        public void OffersAddUpFromTheBestLevelAndSellReadsTheBuyBook()
        {
            double[] buy = { 1.9, 2.9, 4 };
            double[] sell = { 7, 8, 9 };

            // Each level counts as its whole part: levels 0 to 1 of the buy book give 1+2 = 3,
            // asking up to level 5 stops at the end with 1+2+4 = 7, and a buy takes 7 from the
            // first sell level.
            Assert.Equal(3, OrdersHelper.CalculateDerivateAmountOffersCumulative(OrderSide.SideValue.Sell, buy, sell, 1));
            Assert.Equal(7, OrdersHelper.CalculateDerivateAmountOffersCumulative(OrderSide.SideValue.Sell, buy, sell, 5)); // past the end
            Assert.Equal(7, OrdersHelper.CalculateDerivateAmountOffers(OrderSide.SideValue.Buy, buy, sell));
        }
    }
}

/*
 * Checks the order type, price and validity that GenerateOrder picks from the order screen data,
 * then the starting order type and wizard length of the DDM form. Screen fills a buy of 10 at
 * limit 61.5 with a visible part of 5 and day validity, and varies only the order type and the
 * activation limit.
 */
using System;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using EvroMex;
using EvroMex.MessagesSend;
using Welralin.FenveTec;
using Xunit;

namespace Welralin.Tests.FenveTec
{
    public class CommissionTests
    {
        static CommisionData Screen(OrderType type, double activation) => new CommisionData
        {
            Symbol = new Symbol(AvailableProviders.ProviderCode.Rsql, "PKN", "ORLEN", new Market("GPW"), "PLPKN0000018"),
            AccountId = "00-11-222",
            OrderSide = OrderSide.Buy,
            OrderType = type,
            Limit = 61.5,
            ActivationLimit = activation,
            Count = 10,
            Wuj = 5,
            DateFrom = new DateTime(2026, 3, 5),
            DateTo = new DateTime(2026, 3, 9),
            TimeInForce = TimeInForceInternal.ValueType.ToDay,
            DeferredPayment = DeferredPaymentType.DeferredPaymentValue.None,
        };

        [Fact]
        public void ActivationLimitTurnsMarketIntoStopAndLimitIntoStopLimit()
        {
            // A non-zero activation limit turns a market order into Stop, which carries the
            // activation limit but no price.
            Order stop = Screen(OrderType.ValueType.Market, 60).GenerateOrder();
            Assert.Equal(OrderType.ValueType.Stop, stop.Type.Value);
            Assert.Equal(60f, stop.ActivationLimit);
            Assert.Null(stop.Price);
            Assert.Null(stop.MaxFloor); // a stop order never carries the visible part

            // A limit order with an activation limit becomes StopLimit and keeps 61.5 as its
            // price.
            Order stopLimit = Screen(OrderType.ValueType.Limit, 60).GenerateOrder();
            Assert.Equal(OrderType.ValueType.StopLimit, stopLimit.Type.Value);
            Assert.Equal(61.5f, stopLimit.Price);

            // An activation limit of 0 leaves a plain Limit, which carries Wuj as MaxFloor.
            Order limit = Screen(OrderType.ValueType.Limit, 0).GenerateOrder();
            Assert.Equal(OrderType.ValueType.Limit, limit.Type.Value);
            Assert.Equal(5f, limit.MaxFloor);
            // "to a day" is sent as GTD with the end date
            Assert.Equal(ValidityOrderType.ValidityOrderValue.GTD, limit.ValidityOrderType.Value);
            Assert.Equal(new DateTime(2026, 3, 9), limit.ExpireDate);
        }

        [Fact]
        public void DdmOrderStartsFromTheMarkerInTheOpposingBook()
        {
            var data = new NewDDMPlusCommisionData();
            data.DataReceiver.CurrentSellValue[0] = -100; // market order in the book
            data.DataReceiver.CurrentSellValue[1] = -20;  // market-to-limit order
            data.DataReceiver.CurrentSellValue[2] = 61.5;
            data.DataReceiver.CurrentBuyValue[0] = -20;

            // A buy reads the sell book at the given index: -100 gives Pkc, -20 gives Pcr and a
            // real price of 61.5 gives Limit, while a sell at index 0 reads -20 from the buy book.
            Assert.Equal(OrderType.ValueType.Pkc, data.GetInitialOrderType(OrderSide.Buy, 0).Value);
            Assert.Equal(OrderType.ValueType.Pcr, data.GetInitialOrderType(OrderSide.Buy, 1).Value);
            Assert.Equal(OrderType.ValueType.Limit, data.GetInitialOrderType(OrderSide.Buy, 2).Value);
            Assert.Equal(OrderType.ValueType.Pcr, data.GetInitialOrderType(OrderSide.Sell, 0).Value);
            // With the third argument set, the sell at index 2 starts as Pkc.
            Assert.Equal(OrderType.ValueType.Pkc, data.GetInitialOrderType(OrderSide.Sell, 2, true).Value); // OCO leg
        }

        [Fact]
        public void DdmWizardLengthAndActivationFollowTheOrderKind()
        {
            var data = new NewDDMPlusCommisionData();
            // Stop and TrailingStop need four wizard steps and an activation limit; Oco takes five
            // steps and needs no activation limit.
            Assert.Equal(4, data.WizardStepCount()); // starts as Stop
            Assert.True(data.IsRequiredActLimit());

            data.DdmOrderType = DdmOrderType.DdmOrderTypeValue.TrailingStop;
            Assert.Equal(4, data.WizardStepCount());
            Assert.True(data.IsRequiredActLimit());

            data.DdmOrderType = DdmOrderType.DdmOrderTypeValue.Oco;
            Assert.Equal(5, data.WizardStepCount());
            Assert.False(data.IsRequiredActLimit());
        }
    }
}

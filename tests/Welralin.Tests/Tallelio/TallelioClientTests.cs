/*
 * Drives TallelioClient end to end against the server held by the shared TallelioStandIn fixture:
 * logon, order placement, change, cancel, fill, positions, order history and a funds rejection.
 * LogOn builds a client the way the app does and blocks until the logon finishes or fails.
 * Positions issues a fresh position request and reads the client's stored reports once the image
 * end arrives. Each test disposes its own clients, while the fixture's market and server live for
 * the whole collection.
 */
using System;
using System.Linq;
using ElteVex;
using ElteVex.Enums;
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Servers.Tallelio;
using Welralin.CommonUi.DataObjects;
using Xunit;
using static Welralin.Tests.Tallelio.TallelioStandIn;

namespace Welralin.Tests.Tallelio
{
    /// <summary>
    /// xUnit injects the collection's shared TallelioStandIn through the constructor, and the
    /// collection keeps these tests from running alongside the others that use it.
    /// </summary>
    [Collection("Tallelio")]
    public class TallelioClientTests
    {
        const string Kghm = "PLKGHM000017";
        readonly TallelioStandIn _standIn;

        public TallelioClientTests(TallelioStandIn standIn)
        {
            _standIn = standIn;
        }

        // The client as the app makes it, pointed at the stand-in by its host setting. A logon is
        // ready once the outlook image has come, which the client asks for after the order image.
        static TallelioClient LogOn(string password)
        {
            // A new GUID per client keeps the client identifier unique across logons in the same
            // run.
            var client = new TallelioClient(Guid.NewGuid().ToString(), TargetPlatform.Android);
            bool ready = false;
            // Once news with content has arrived, the flag is never reset, even if more events
            // follow.
            client.OutlookNewsHandler += (s, e) => ready |= e.ReceivedNews != null;
            client.HostAddress = "127.0.0.1";
            client.ConnectToBrokerageAccount(new Logon("jan", password));
            // The result of WaitFor is ignored here: callers assert on Status, which tells a
            // completed logon from LogOnError.
            WaitFor(() => ready || client.Status == TallelioClientStatus.LogOnError);
            return client;
        }

        /// <summary>
        /// Builds a day-valid buy order for the KGHM ISIN on the given account, without deferred
        /// payment. The price is null for order types that take none.
        /// </summary>
        static Order NewOrder(string account, OrderType type, double quantity, double? price)
        {
            return new Order
            {
                Isin = Kghm, Side = OrderSide.SideValue.Buy, Type = type, OrderQty = quantity, Price = price, AccountNumber = account,
                ValidityOrderType = ValidityOrderType.ValidityOrderValue.Day, TradeDate = DateTime.Today, Otp = DeferredPaymentType.DeferredPaymentValue.Without,
            };
        }

        // Quantity of KGHM and cash of the account, from a fresh position request.
        static (double Quantity, double Cash) Positions(TallelioClient client, string account)
        {
            // Only the image end for the requested account counts, so an image end for another
            // account cannot end the wait early.
            var ended = false;
            EventHandler<PositionsImageEndEventArgs> onEnd = (s, e) => ended |= e.AccountNumber == account;
            client.ImageEndForPositionHandler += onEnd;
            client.PositionRequest(new PositionRequest { AccountNumber = account, RequestKind = PositionRequest.SubscriptionRequestKind.State });
            Assert.True(WaitFor(() => ended));
            // The handler is removed so that repeated calls do not pile up handlers that keep
            // setting old flags.
            client.ImageEndForPositionHandler -= onEnd;
            var pln = Currency.FromCurrencyString("PLN");
            // A missing KGHM position report counts as quantity 0; the cash is read from the
            // financial report's BCSH value.
            return (client.FindPositionReport(account, Kghm, pln, new Market("GPW"))?.Amount ?? 0, client.FindPositionReportFinancial(account, pln).BCSH.Value);
        }

        [Fact]
        public void LogonGivesTheAccountsAndAWrongPasswordIsRefused()
        {
            var client = LogOn("tajne123");
            Assert.Equal(TallelioClientStatus.LogOn, client.Status);
            // The account list must hold exactly one broker account with this number, and a logon
            // token must be issued.
            Assert.Equal("00-22-123456", client.LogonData.BrokerAccounts.Single().Number);
            Assert.NotEmpty(client.LogonData.StaticaToken);
            client.Disconnect();
            client.Dispose();

            // A second logon with another password must end in LogOnError rather than time out.
            var refused = LogOn("zle-haslo");
            Assert.Equal(TallelioClientStatus.LogOnError, refused.Status);
            refused.Disconnect();
            refused.Dispose();
        }

        [Fact]
        public void OrdersTradeChangeAndCancelAndShowInHistoryAndPositions()
        {
            var client = LogOn("tajne123");
            string account = client.LogonData.BrokerAccounts[0].Number;
            var before = Positions(client, account);
            double last = _standIn.Market.Find(Kghm).Last;

            // A limit below the market rests; the change and the cancel reach it.
            var limit = NewOrder(account, OrderType.ValueType.Limit, 10, Math.Round(last * 0.8, 2));
            // The ??= keeps only the first status event, which is the acknowledgement of the new
            // order.
            OrderEventArgs placed = null;
            limit.OrderStatusHandler += (s, e) => placed ??= e;
            client.NewOrder(limit);
            Assert.True(WaitFor(() => placed != null));
            Assert.True(placed.IsValid);
            Assert.Equal(OrderStatus.OrderStatusValue.New, placed.OrderExecutionReport.OrderStatus.Value);

            OrderChangeEventArgs changed = null;
            var change = new OrderChange { NormetorOrderId = limit.NormetorOrderId, Isin = Kghm, AccountNumber = account, OrderQty = 5, Price = Math.Round(last * 0.7, 2),
                Side = limit.Side, Type = limit.Type, ValidityOrderType = limit.ValidityOrderType, Otp = limit.Otp };
            change.OrderChangeHandler += (s, e) => changed = e;
            client.OrderChange(change);
            Assert.True(WaitFor(() => changed != null));
            Assert.True(changed.IsValid);
            // The confirmed change is written back into the original Order object, so its quantity
            // drops from 10 to 5.
            Assert.Equal(5, limit.OrderQty);

            OrderCancelEventArgs cancelled = null;
            var cancel = new OrderCancel { NormetorOrderId = limit.NormetorOrderId, Isin = Kghm, AccountNumber = account, Side = limit.Side, OrderQty = 5 };
            cancel.OrderCancelHandler += (s, e) => cancelled = e;
            client.OrderCancel(cancel);
            // Waits for both the cancel reply and the original order's status to become Canceled,
            // because they can arrive separately.
            Assert.True(WaitFor(() => cancelled != null && limit.OrderStatus.Value == OrderStatus.OrderStatusValue.Canceled));
            Assert.True(cancelled.IsValid);

            // A market order fills at once: the securities come in, the cash goes out.
            var market = NewOrder(account, OrderType.ValueType.Pkc, 3, null);
            OrderExecutionReport filled = null;
            // Intermediate statuses are ignored; only the report with the Executed status is kept
            // for its net money.
            market.OrderStatusHandler += (s, e) => { if (e.OrderExecutionReport?.OrderStatus.Value == OrderStatus.OrderStatusValue.Executed) filled = e.OrderExecutionReport; };
            client.NewOrder(market);
            Assert.True(WaitFor(() => filled != null));
            var after = Positions(client, account);
            Assert.Equal(before.Quantity + 3, after.Quantity);
            // With 3 bought, a position of 10 becomes 13. Cash drops by the fill's net money and
            // is compared to 2 decimal places to absorb floating-point error.
            Assert.Equal(before.Cash - filled.NetMoney.Value, after.Cash, 2);

            // Both orders are in today's history.
            OrderHistoryEventArgs history = null;
            // A single-day range on today, first page, is enough to hold both orders placed in
            // this test.
            var request = new OrderHistory { AccountNumber = account, StartDate = DateTime.Today, EndDate = DateTime.Today, NorsavanPageNumber = 0 };
            request.OrderHistoryHandler += (s, e) => history = e;
            client.SendOrderHistory(request);
            Assert.True(WaitFor(() => history != null));
            Assert.True(history.IsValid);
            // The resting limit order must show as Canceled and the market order as Executed, each
            // matched by its order id.
            Assert.Contains(history.HistoryOrders, o => o.NormetorOrderId.Equals(limit.NormetorOrderId) && o.OrderStatus.Value == OrderStatus.OrderStatusValue.Canceled);
            Assert.Contains(history.HistoryOrders, o => o.NormetorOrderId.Equals(market.NormetorOrderId) && o.OrderStatus.Value == OrderStatus.OrderStatusValue.Executed);
            client.Disconnect();
            client.Dispose();
        }

        [Fact]
        public void ABuyAboveTheCashIsRefusedWithTheServersReason()
        {
            var client = LogOn("tajne123");
            // A market buy of one million shares goes beyond the account's cash.
            var order = NewOrder(client.LogonData.BrokerAccounts[0].Number, OrderType.ValueType.Pkc, 1000000, null);
            OrderEventArgs answer = null;
            order.OrderStatusHandler += (s, e) => answer = e;
            client.NewOrder(order);
            Assert.True(WaitFor(() => answer != null));
            Assert.False(answer.IsValid);
            // The rejection is reported through BusinessMessageReject, and its text must equal the
            // server's reason exactly.
            Assert.Equal("Insufficient funds", answer.BusinessMessageReject.RejectErrorMessage);
            client.Disconnect();
            client.Dispose();
        }
    }
}

/*
 * Runs WasProvider against the shared WasStandIn server: a synced connection that streams trade
 * quotes, history served from the market's candles, and a refused token. Connect builds a provider
 * with a token and records every status it reports. ConnectSynced first has the server's UserStore
 * issue a valid token and then waits for Synced. Received data is read through RecordingReceiver,
 * and cached history is deleted first so the server must answer.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using ElteVex;
using ElteVex.Containers;
using ElteVex.Enums;
using ElteVex.Provider;
using WasClient;
using WasClient.ConnectionEngine.Settings;
using Xunit;

namespace Welralin.Tests.Was
{
    // Tests that set the process-wide CustomServerIPHandler share one collection, so none runs
    // while another points the settings elsewhere.
    [Collection("CustomServerIPHandler")]
    public class WasProviderTests : IClassFixture<WasStandIn>
    {
        /// <summary>
        /// One WasStandIn per test class through IClassFixture; its market and users are shared by
        /// all the tests here.
        /// </summary>
        readonly WasStandIn _was;

        public WasProviderTests(WasStandIn was)
        {
            _was = was;
        }

        /// <summary>
        /// The token is passed as UTF-8 bytes inside WasBosSettings before the connection loop
        /// starts, so settings must be set before StartConnectionLoop.
        /// </summary>
        WasProvider Connect(string token, ConcurrentQueue<MainServerStatus> statuses)
        {
            var provider = new WasProvider("1.0", TargetPlatform.Android);
            // Statuses are only ever enqueued, so a test can later check for a status regardless
            // of the order they arrived in.
            provider.StatusEventHandler += (sender, args) => statuses.Enqueue(args.Status);
            provider.SetWasSettings(new WasBosSettings(Encoding.UTF8.GetBytes(token)));
            provider.StartConnectionLoop();
            return provider;
        }

        WasProvider ConnectSynced()
        {
            var statuses = new ConcurrentQueue<MainServerStatus>();
            // The token is issued by the server's own user store, so the server will accept it.
            var provider = Connect(_was.Users.IssueToken(_was.Users.Find("jan"), "was"), statuses);
            Assert.True(WasStandIn.WaitFor(() => statuses.Contains(MainServerStatus.Synced)));
            return provider;
        }

        [Fact]
        public void SubscribedInstrumentGetsTheQuotesOfNewTrades()
        {
            var provider = ConnectSynced();
            // Sorted by short name, so the check does not depend on the order the symbols arrive
            // in.
            Assert.Equal(new[] { "AAPL", "SAP" }, provider.GetAllReceivedSymbols().Select(s => s.ShortName).OrderBy(s => s));
            Symbol apple = provider.GetAllReceivedSymbols().Single(s => s.ShortName == "AAPL");

            var receiver = new RecordingReceiver();
            // Subscribes current state and records together; a non-null price shows that the first
            // quote has arrived.
            Assert.True(provider.SubscribeSymbol(new SubscribeParams { DataReceiver = receiver, Symbol = apple, SubscribeDataTypeAndInterval = SubscribeType.CurrentState | SubscribeType.Records }));
            Assert.True(WasStandIn.WaitFor(() => receiver.Price != null));
            var instrument = _was.Market.Find("AAPL");
            // The trade is priced 1.23 above the last price, so a last of 100 becomes 101.23, and
            // that exact price must reach the receiver.
            var trade = _was.Market.Execute(instrument, instrument.Last + 1.23, 10);

            Assert.True(WasStandIn.WaitFor(() => receiver.Price == trade.Price));
            // The symbol properties delivered with the subscription must give a price precision of
            // 2.
            Assert.Equal(2, receiver.Properties.Precision);
            provider.Disconnect(true);
        }

        [Fact]
        public void HistoryRequestReturnsTheSessionCandles()
        {
            var provider = ConnectSynced();
            Symbol sap = provider.GetAllReceivedSymbols().Single(s => s.ShortName == "SAP");
            DeleteCachedHistory(sap);

            var receiver = new RecordingReceiver();
            var history = new SubscribeDataTypeAndInterval { SubscribeType = SubscribeType.History, IntervalData = new IntervalData(Interval.Day, 1) };
            provider.SubscribeSymbol(new SubscribeParams { DataReceiver = receiver, Symbol = sap, SubscribeDataTypeAndInterval = history });

            Assert.True(WasStandIn.WaitFor(() => receiver.History != null));
            // The unbounded date range takes every daily candle the market holds for the
            // instrument, to compare with the received closes and times.
            var candles = _was.Market.History(_was.Market.Find("SAP"), 1440, DateTime.MinValue, DateTime.MaxValue);
            Assert.Equal(candles.Select(c => c.Close), receiver.History.Values);
            Assert.Equal(candles.Select(c => c.Time), receiver.History.Times);
            provider.Disconnect(true);
        }

        [Fact]
        public void UnknownTokenIsRefused()
        {
            var statuses = new ConcurrentQueue<MainServerStatus>();
            var provider = Connect("not-a-token", statuses);

            // An invalid token ends in ServerError, the provider never reaches Synced, and it has
            // no symbols.
            Assert.True(WasStandIn.WaitFor(() => statuses.Contains(MainServerStatus.ServerError)));
            Assert.DoesNotContain(MainServerStatus.Synced, statuses);
            Assert.Empty(provider.GetAllReceivedSymbols());
        }

        // History the client cached on an earlier run would be served without the server.
        static void DeleteCachedHistory(Symbol symbol)
        {
            string directory = HistoryStorageHelper.GetDirectoryForHistory(AvailableProviders.ProviderCode.Was, symbol.Isin, symbol.Market);
            // Path.Combine with "*" gives the search pattern for every file in the symbol's
            // history directory.
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.DirectoryExists(directory))
            {
                foreach (string file in store.GetFileNames(Path.Combine(directory, "*")))
                {
                    store.DeleteFile(Path.Combine(directory, file));
                }
            }
        }
    }
}

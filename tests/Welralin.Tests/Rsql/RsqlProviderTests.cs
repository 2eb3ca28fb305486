/*
 * Tests that RSQLProvider logs in, rejects a bad password, streams current state and serves
 * intraday and daily history, each checked against the same MarketState the RsqlServer serves. The
 * constructor starts a fresh server and provider for every test, and Dispose tears them down.
 * Provider status events and receiver callbacks arrive on other threads, so they are pushed into
 * BlockingCollections. The tests block on those collections with WaitStatus and WaitFor until a
 * matching item comes or the stream goes quiet.
 */
using System;
using System.Collections.Concurrent;
using System.IO.IsolatedStorage;
using System.Linq;
using ElteVex;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.Enums;
using ElteVex.EventArguments;
using ElteVex.Interfaces;
using ElteVex.Provider;
using RSQLClient;
using Servers.Market;
using Servers.Rsql;
using Servers.Users;
using Xunit;

namespace Welralin.Tests.Rsql
{
    // RSQLProvider against the RSQL stand-in, which each test starts on free ports; the client's
    // settings (cluster hosts and ports in Defines) point it there. The collection keeps the
    // classes that set those static settings from running at the same time.
    [Collection("RSQL stand-in")]
    public class RsqlProviderTests : IDisposable
    {
        /// <summary>
        /// Timeout for each single TryTake, not for a whole wait: a wait only ends in failure after
        /// this long without any new item.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        readonly MarketState _market = MarketState.Load();
        readonly RsqlServer _server;
        readonly RSQLProvider _provider;
        /// <summary>
        /// Filled by the provider's StatusEventHandler and drained by WaitStatus, so each status
        /// can be consumed only once.
        /// </summary>
        readonly BlockingCollection<ProviderStatusEventArgs> _statuses = new BlockingCollection<ProviderStatusEventArgs>();

        /// <summary>
        /// Queues only current states and histories for the tests to wait on; every other callback
        /// is a no-op.
        /// </summary>
        class Receiver : IDataReceiver
        {
            public readonly BlockingCollection<CurrentState> States = new BlockingCollection<CurrentState>();
            public readonly BlockingCollection<History> Histories = new BlockingCollection<History>();
            public void OnCurrentState(ref CurrentState currentState) => States.Add(currentState);
            public void OnHistory(History history) => Histories.Add(history);
            public void OnSessionChanged(DateTime date) { }
            public void OnRecord(ref global::ElteVex.Containers.Record record) { }
            public void OnOffersLine(ref OffersLines offersLines) { }
            public void OnSynchroniaztion(Synchronization synchronization) { }
            public void OnSynchronizationStep(int step) { }
            public void OnLastTransaction(LatestTransactions.LastTransaction[] transactions) { }
            public void OnDataOperations(DataOperations historyOperations) { }
            public void OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties) { }
        }

        /// <summary>
        /// Settings must point at the running server before the provider is built and connects, so
        /// the start, PointAt and construction order matters.
        /// </summary>
        public RsqlProviderTests()
        {
            _server = new RsqlServer(_market, UserStore.Load());
            _server.Start();
            RsqlSettings.PointAt(_server);
            _provider = new RSQLProvider(TargetPlatform.Android, "test-app");
            _provider.StatusEventHandler += (s, e) => _statuses.Add(e);
        }

        /// <summary>
        /// Disconnects the client before stopping the server it is connected to.
        /// </summary>
        public void Dispose()
        {
            _provider.Disconnect();
            _server.Stop();
        }

        /// <summary>
        /// Takes statuses in arrival order and discards every one that does not match. A status
        /// seen before the wait started is therefore already gone. It throws when no status arrives
        /// within Wait.
        /// </summary>
        ProviderStatusEventArgs WaitStatus(MainServerStatus status)
        {
            while (_statuses.TryTake(out var e, Wait))
            {
                if (e.Status == status)
                {
                    return e;
                }
            }
            throw new TimeoutException("status " + status);
        }

        /// <summary>
        /// Same consume-and-skip loop as WaitStatus over any queue; the first item that passes
        /// match is returned and all earlier ones are lost.
        /// </summary>
        static T WaitFor<T>(BlockingCollection<T> items, Func<T, bool> match)
        {
            while (items.TryTake(out var item, Wait))
            {
                if (match(item))
                {
                    return item;
                }
            }
            throw new TimeoutException();
        }

        /// <summary>
        /// Logging in is complete only once SymbolListPresent is seen. It returns the single
        /// received symbol with the short name the tests use, and Single throws if it is missing or
        /// duplicated.
        /// </summary>
        Symbol LogIn()
        {
            _provider.Connect(BrandingVersion.Norsavan, new RsqlAuthorizationCommon { Login = "jan", Password = "tajne123" });
            WaitStatus(MainServerStatus.SymbolListPresent);
            return _provider.ReceivedSymbols.Single(s => s.ShortName == "KGHM");
        }

        [Fact]
        public void LogsInAndGetsTheSymbolList()
        {
            LogIn();

            // Both sides are sorted, so this checks that the sets of ISINs for the GPW market
            // match regardless of order.
            Assert.Equal(_market.Instruments.Where(i => i.MarketName == "GPW").Select(i => i.Isin).OrderBy(i => i), _provider.ReceivedSymbols.Select(s => s.Isin).OrderBy(i => i));
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheServerText()
        {
            _provider.Connect(BrandingVersion.Norsavan, new RsqlAuthorizationCommon { Login = "jan", Password = "zle" });

            // The refusal carries the server's message text in AdditionalInfo, and the provider
            // must not reach the symbol list state.
            var refused = WaitStatus(MainServerStatus.UsedSessionError);
            Assert.Contains("Spróbuj ponownie", refused.AdditionalInfo);
            Assert.NotEqual(MainServerStatus.SymbolListPresent, _provider.MainStatus);
        }

        [Fact]
        public void SubscriptionGetsTheCurrentStateAndThenTrades()
        {
            var symbol = LogIn();
            var instrument = _market.Find("KGHM");
            var receiver = new Receiver();

            Assert.True(_provider.SubscribeSymbol(new SubscribeParams { DataReceiver = receiver, Symbol = symbol, SubscribeDataTypeAndInterval = SubscribeType.CurrentState }));
            // The first snapshot is recognised by its reference price, which equals the
            // instrument's reference in MarketState.
            WaitFor(receiver.States, s => s.Reference.HasValue && s.Reference.Value == instrument.Reference);
            // Trades 2% above the reference: with a reference of 100 the trade price is 102, and
            // the volume is 17.
            var trade = _market.Execute(instrument, instrument.Reference * 1.02, 17);

            // Earlier states whose value differs are skipped; the state carrying the trade's exact
            // price must also report its volume of 17.
            var state = WaitFor(receiver.States, s => s.Value.HasValue && s.Value.Value == trade.Price);
            Assert.Equal(17, state.Volume.Value);
        }

        [Fact]
        public void IntradayAndDailyHistoryComeFromTheTrades()
        {
            var symbol = LogIn();
            var instrument = _market.Find("KGHM");
            DeleteCachedHistory(symbol);
            // Steps back from the session date to the previous weekday: if the session falls on a
            // Monday, this gives Sunday, then Saturday, then Friday.
            var day = _market.SessionDate.AddDays(-1);
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
            {
                day = day.AddDays(-1);
            }
            var receiver = new Receiver();

            // Ten-minute history for that one day. Both subscriptions share one receiver, and each
            // WaitFor takes the next non-empty history.
            _provider.SubscribeSymbol(new SubscribeParams { DataReceiver = receiver, Symbol = symbol,
                SubscribeDataTypeAndInterval = new SubscribeDataTypeAndInterval { SubscribeType = SubscribeType.History, IntervalData = new IntervalData(Interval.Minute, 10), HistoryDate = day } });
            var intraday = WaitFor(receiver.Histories, h => h.Size > 0);
            _provider.SubscribeSymbol(new SubscribeParams { DataReceiver = receiver, Symbol = symbol,
                SubscribeDataTypeAndInterval = new SubscribeDataTypeAndInterval { SubscribeType = SubscribeType.History, IntervalData = new IntervalData(Interval.Day, 1) } });
            var daily = WaitFor(receiver.Histories, h => h.Size > 0);

            // Expected candles come from MarketState with the same 10-minute interval and a
            // one-day range. Times, closes and opens must match element by element.
            var candles = _market.History(instrument, 10, day, day);
            Assert.Equal(candles.Select(c => c.Time), intraday.Times);
            Assert.Equal(candles.Select(c => c.Close), intraday.Values);
            Assert.Equal(candles.Select(c => c.Open), intraday.Opens);
            // Daily expectations span one year back from the chosen day up to the day before the
            // session. Only the date part of each time is compared, and Values hold the closes.
            var sessions = _market.History(instrument, 1440, day.AddYears(-1), _market.SessionDate.AddDays(-1));
            Assert.Equal(sessions.Select(c => c.Time.Date), daily.Times.Select(t => t.Date));
            Assert.Equal(sessions.Select(c => c.Close), daily.Values);
        }

        // History already stored by an earlier run would be served without asking the server.
        static void DeleteCachedHistory(Symbol symbol)
        {
            // The directory is derived from the provider code, ISIN and market, so only this
            // symbol's cache is cleared.
            string directory = HistoryStorageHelper.GetDirectoryForHistory(AvailableProviders.ProviderCode.Rsql, symbol.Isin, symbol.Market);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.DirectoryExists(directory))
                {
                    // Only files are deleted; the directory itself stays.
                    foreach (var file in store.GetFileNames(directory + "/*"))
                    {
                        store.DeleteFile(directory + "/" + file);
                    }
                }
            }
        }
    }
}

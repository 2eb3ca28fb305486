/*
 * Integration tests that start the market, RSQL and alerts-cloud servers in the constructor, log a
 * provider in over RSQL, and drive AlertsManager through a full alert life cycle, an expired token
 * and a refused definition. xUnit builds a new instance for each test, so every test gets its own
 * servers, provider and manager. Dispose tears them down after the test. Two nested fakes feed the
 * manager: LoginTokenProvider builds the cloud credential, and Messages records the definition and
 * HTTP errors the manager reports so that the asserts can read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AlertsModule;
using AlertsModule.DataObjects;
using AlertsModule.Factories;
using AlertsModule.Helpers;
using ElteVex;
using ElteVex.Enums;
using RSQLClient;
using Servers.Alerts;
using Servers.Market;
using Servers.Rsql;
using Servers.Users;
using Welralin.Tests.Rsql;
using Xunit;

namespace Welralin.Tests.Alerts
{
    /// <summary>
    /// AlertsManager against the alerts cloud and RSQL stand-ins: the user logs in to RSQL, the
    /// alerts connection gets its cloud token, and the alerts go through the cloud's REST; an event
    /// comes back as a CA message on the RSQL connection.
    /// </summary>
    [Collection("RSQL stand-in")]
    public class AlertsManagerTests : IDisposable
    {
        /// <summary>
        /// The same MarketState is handed to both servers and kept here, so a trade that a test
        /// executes on it is the trade the alert check sees.
        /// </summary>
        readonly MarketState _market = MarketState.Load();
        readonly RsqlServer _rsql;
        readonly AlertsCloud _cloud;
        readonly RSQLProvider _provider;
        /// <summary>
        /// Initialised as a field so that it already exists when the constructor passes it to
        /// AlertExceptionHelper.
        /// </summary>
        readonly Messages _messages = new Messages();
        readonly AlertsManager _manager;
        readonly Instrument _kghm;

        /// <summary>
        /// Order matters. The RSQL server starts before the cloud that is given it, and
        /// RsqlSettings points at it before the provider connects. The manager is built only after
        /// the login wait, so a failed login throws from the constructor instead of failing a later
        /// assert.
        /// </summary>
        public AlertsManagerTests()
        {
            var users = UserStore.Load();
            _rsql = new RsqlServer(_market, users);
            _rsql.Start();
            _cloud = new AlertsCloud(_market, users, _rsql);
            _cloud.Start();
            RsqlSettings.PointAt(_rsql);
            _provider = new RSQLProvider(TargetPlatform.Android, "test-app");
            _provider.Connect(BrandingVersion.Tornera, new RsqlAuthorizationCommon { Login = "jan", Password = "tajne123" });
            // Login counts as done once the provider reports its symbol list present; WaitFor
            // polls for up to ten seconds.
            Assert.True(WaitFor(() => _provider.MainStatus == MainServerStatus.SymbolListPresent), "RSQL login");
            _manager = new AlertsManager(_provider, new LoginTokenProvider(), new AlertExceptionHelper(_messages));
            // The tests read this instrument's Last and TradeNo again after executing trades,
            // expecting them to follow those trades.
            _kghm = _market.Find("KGHM");
        }

        /// <summary>
        /// Reverse order of setup: the client disconnects first, then the cloud stops, then the
        /// RSQL server the cloud was given.
        /// </summary>
        public void Dispose()
        {
            _provider.Disconnect();
            _cloud.Stop();
            _rsql.Stop();
        }

        /// <summary>
        /// AddAlertHandler fires once per add, with the created definition. The stored copy is
        /// expected to carry SymbolName filled in from the ISIN and SellItemType as None, although
        /// the request carried Value for it.
        /// </summary>
        [Fact]
        public async Task AlertIsAddedListedModifiedFiredAndDeleted()
        {
            Assert.True(await _manager.Connection.ConnectAsync());
            Assert.True(_manager.Connection.IsConnected);

            var added = new List<AlertDefinitionData>();
            _manager.AddAlertHandler += added.Add;
            var alert = new AlertDefinitionData { Name = "KGHM up", Isin = _kghm.Isin, Side = StartfromSide.Buy, Notifications = NotificationFlag.Push,
                                                  BuyItemType = BuySellItemType.Value, BuyOperator = 1, BuyValue = _kghm.Last + 5, SellItemType = BuySellItemType.Value };
            Assert.True(await _manager.AddAlertAsync(AlertDefinitionDataFactory.ForCreate(alert, true, false)));
            Assert.NotNull(added.Single());

            var stored = (await _manager.GetAlertsAsync()).Single();
            Assert.Equal(("KGHM up", "KGHM", BuySellItemType.None), (stored.Name, stored.SymbolName, stored.SellItemType));

            // Worked example: with Last at 100 the limit becomes 102. The trade at 101 stays short
            // of it and must not fire, while the trade at 103 crosses it, so the event carries
            // side 'B' and value 103, which is by then the instrument's Last.
            double limit = _kghm.Last + 2;
            stored.BuyValue = limit;
            Assert.True(await _manager.ModifyAlertAsync(AlertDefinitionDataFactory.ForModification(stored, true, false)));
            // Compared to six decimal places, so that a small rounding in the round trip of the
            // double does not fail the test.
            Assert.Equal(limit, (await _manager.GetAlertsAsync()).Single().BuyValue, 6);

            // TrySetResult keeps only the first event, so if the lower trade fired, its value
            // would fail the assert below.
            var fired = new TaskCompletionSource<AlertEventGenerate>();
            _manager.Connection.NewAlertEventHandler += a => fired.TrySetResult(a);
            _market.Execute(_kghm, limit - 1, 10);
            _market.Execute(_kghm, limit + 1, 10);
            // WaitAsync bounds the wait at five seconds, so a missing event fails with a timeout
            // instead of hanging the run.
            var generated = await fired.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal((stored.Id.Value, 'B', _kghm.Last), (generated.AlertUID, generated.Side, generated.Value));
            // The single history entry, read with the arguments 10 and 0, must name the alert, the
            // buy side and the trade number of the execution that fired it.
            var listed = (await _manager.GetAlertEventsAsync(10, 0)).Single();
            Assert.Equal((stored.Id.Value, StartfromSide.Buy, _kghm.TradeNo), (listed.IdAlert, listed.Side, listed.NumberSourceTransaction));

            Assert.True(await _manager.DeleteAlertAsync(stored.Id.Value));
            Assert.Empty(await _manager.GetAlertsAsync());
        }

        /// <summary>
        /// A 300 ms token lifetime followed by a 500 ms pause makes the token stale before the
        /// first request. The manager then returns null instead of throwing, and the 401 reaches
        /// the message provider exactly once.
        /// </summary>
        [Fact]
        public async Task ExpiredTokenIsReportedAsUnauthorized()
        {
            _cloud.TokenLifetime = TimeSpan.FromMilliseconds(300);
            Assert.True(await _manager.Connection.ConnectAsync());
            await Task.Delay(500);

            Assert.Null(await _manager.GetAlertsAsync());
            Assert.Equal(HttpStatusCode.Unauthorized, _messages.ServiceErrors.Single());
        }

        /// <summary>
        /// An ISIN the market does not hold is refused. AddAlertAsync returns false,
        /// AddAlertHandler still fires once but with null, and the definition error names only the
        /// isin field. The raw definition is sent here, not one built by the factory.
        /// </summary>
        [Fact]
        public async Task RefusedDefinitionReportsItsFields()
        {
            Assert.True(await _manager.Connection.ConnectAsync());
            var added = new List<AlertDefinitionData>();
            _manager.AddAlertHandler += added.Add;
            var alert = new AlertDefinitionData { Name = "nothing", Isin = "XX0000000000", BuyItemType = BuySellItemType.Value, BuyOperator = 1, BuyValue = 1 };

            Assert.False(await _manager.AddAlertAsync(alert));
            Assert.Null(added.Single());
            Assert.Equal(new[] { "isin" }, _messages.DefinitionErrors.Single().Select(e => e.Key));
        }

        /// <summary>
        /// Sleeps 20 ms before each check, so the condition is polled about fifty times a second
        /// until it holds or the timeout passes; SpinUntil returns whether it held.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            return SpinWait.SpinUntil(() => { Thread.Sleep(20); return condition(); }, milliseconds);
        }

        // The Tornera way: the cloud credential is Base64 of "login:password".
        class LoginTokenProvider : IAlertsConnectionTokenProvider
        {
            /// <summary>
            /// The cast throws for any authorization data other than RsqlAuthorizationCommon.
            /// </summary>
            public string GetToken(RsqlAuthorizationData AutorizationData)
            {
                var data = (RsqlAuthorizationCommon)AutorizationData;
                return CryptHelper.Base64Encode(data.Login + ":" + data.Password);
            }
        }

        /// <summary>
        /// Records what AlertExceptionHelper reports so the tests can assert on it. An undefined
        /// error is rethrown, so it cannot pass unnoticed.
        /// </summary>
        class Messages : IExceptionMessageProvider
        {
            public readonly List<Dictionary<string, string>> DefinitionErrors = new List<Dictionary<string, string>>();
            public readonly List<HttpStatusCode> ServiceErrors = new List<HttpStatusCode>();

            /// <summary>
            /// ToDictionary throws on a repeated key, so a response naming the same field twice
            /// would fail the test.
            /// </summary>
            public void SendDefinitionError(AlertResponseData Response, IEnumerable<KeyValuePair<string, string>> Errors) =>
                DefinitionErrors.Add(Errors.ToDictionary(e => e.Key, e => e.Value));

            public void SendServiceError(HttpStatusCode ErrorCode) => ServiceErrors.Add(ErrorCode);

            public void SendUndefinedError(WebException Excep) => throw new InvalidOperationException("undefined error", Excep);
        }
    }
}

/*
 * Checks that HistoryMessageGenerator turns history subscriptions into REST paths and request ids,
 * and that HistoryMessageParser reads those ids and JSON history back. Params builds a WAS history
 * subscription for one fixed symbol. Each test passes an interval, an optional history day and a
 * session date into the generator, or passes an id and JSON into the parser.
 */
using System;
using ElteVex;
using ElteVex.Containers;
using ElteVex.Enums;
using ElteVex.Provider;
using WasClient.History;
using Xunit;

namespace Welralin.Tests.Was
{
    public class WasHistoryMessageTests
    {
        /// <summary>
        /// A null date means no specific day, which the end-of-day test uses.
        /// </summary>
        static SubscribeParams Params(IntervalData interval, DateTime? date)
        {
            return new SubscribeParams
            {
                Symbol = new Symbol(AvailableProviders.ProviderCode.Was, "AAPL", "APPLE INC", new Market("XNAS"), "US0378331005"),
                SubscribeDataTypeAndInterval = new SubscribeDataTypeAndInterval { SubscribeType = SubscribeType.History, IntervalData = interval, HistoryDate = date }
            };
        }

        [Fact]
        public void IntradayRequestNamesItsDayAndTenMinuteData()
        {
            // A 20-minute interval is requested as ten-minute data: the path type is m10, and the
            // id carries 10 and the day.
            var request = HistoryMessageGenerator.GenerateSubscriptionRequestMessage(Params(new IntervalData(Interval.Minute, 20), new DateTime(2024, 1, 5)), new DateTime(2024, 1, 8), "XNAS");

            // The path puts the day as both start and end, with month and day not padded to two
            // digits.
            Assert.Equal("/stockquotes/XNAS:US0378331005?type=m10&dt_from=2024-1-5&dt_to=2024-1-5&format=short", request.RestPath);
            Assert.Equal("XNAS:US0378331005:10:20240105", request.RequestId);
            // Intraday requests carry no session date to verify.
            Assert.Null(request.VerifySessionDate);
            // Parsing the id back gives the interval 10 and the requested day, so the id
            // round-trips.
            var id = HistoryMessageParser.HeaderToId(request.RequestId);
            Assert.Equal(10, id.Interval);
            Assert.Equal(new DateTime(2024, 1, 5), id.Date);
        }

        [Fact]
        public void EodRequestIsCheckedAgainstTheSession()
        {
            var session = new DateTime(2024, 1, 8);
            // Daily history with no day set, generated against the given session date.
            var request = HistoryMessageGenerator.GenerateSubscriptionRequestMessage(Params(new IntervalData(Interval.Day, 1), null), session, "XNAS");

            Assert.Equal("/stockquotes/XNAS:US0378331005?type=eod&format=short", request.RestPath);
            // An end-of-day request keeps the session date so the response can be checked against
            // it, and its id parses to interval 1440.
            Assert.Equal(session, request.VerifySessionDate);
            Assert.Equal(1440, HistoryMessageParser.HeaderToId(request.RequestId).Interval);
            // Hourly intervals are not supported by the generator and must throw.
            Assert.ThrowsAny<Exception>(() => HistoryMessageGenerator.GenerateSubscriptionRequestMessage(Params(new IntervalData(Interval.Hour, 1), null), session, "XNAS"));
        }

        [Fact]
        public void TicksAtOneSecondAreKeptApart()
        {
            // Interval 0 in the id selects tick parsing. The second tick gives its volume under
            // "u" instead of "v" and still lands in Volumes.
            var data = HistoryMessageParser.ParseHistoryData(HistoryMessageParser.HeaderToId("XNAS:US0378331005:0:20240105"),
                "[{\"t\":1704445200,\"p\":10.5,\"v\":3},{\"t\":1704445200,\"p\":10.6,\"u\":4}]");

            Assert.Equal(new[] { 10.5, 10.6 }, data.Values);
            Assert.Equal(new[] { 3.0, 4.0 }, data.Volumes);
            // Two ticks with the same second are pushed 1 ms apart so their times stay distinct,
            // and tick data has no opens.
            Assert.Equal(TimeSpan.FromMilliseconds(1), data.Times[1] - data.Times[0]);
            Assert.Null(data.Opens);
        }

        [Fact]
        public void CandlesFillOpenLowHighClose()
        {
            // An id ending in EOD selects candle parsing, where o, m, x, c and l fill Opens, Mins,
            // Maxs, Values and Volumes.
            var data = HistoryMessageParser.ParseHistoryData(HistoryMessageParser.HeaderToId("XNAS:US0378331005:EOD"),
                "[{\"t\":1704412800,\"o\":10,\"m\":9,\"x\":12,\"c\":11,\"l\":500}]");

            Assert.Equal(new[] { 10.0 }, data.Opens);
            Assert.Equal(new[] { 9.0 }, data.Mins);
            Assert.Equal(new[] { 12.0 }, data.Maxs);
            Assert.Equal(new[] { 11.0 }, data.Values);
            Assert.Equal(new[] { 500.0 }, data.Volumes);
            // An empty JSON array yields null rather than an empty History.
            Assert.Null(HistoryMessageParser.ParseHistoryData(HistoryMessageParser.HeaderToId("XNAS:US0378331005:EOD"), "[]"));
            // A candle lacking the min, max and volume fields makes parsing throw.
            Assert.ThrowsAny<Exception>(() => HistoryMessageParser.ParseHistoryData(HistoryMessageParser.HeaderToId("XNAS:US0378331005:EOD"), "[{\"t\":1704412800,\"o\":10,\"c\":11}]"));
        }
    }
}

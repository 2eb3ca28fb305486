/*
 * Feeds raw JSON strings to ReceivedMessageParser.ProcessMessageData and checks the typed objects
 * it returns. The op field chooses the message type. A data message is split into per-instrument
 * entries and statistics entries, and an instrument list reads a step table that is either an
 * array of ranges or a string id. Unknown or missing op values make it throw.
 */
using System;
using System.Linq;
using System.Reflection;
using WasClient.ConnectionModels;
using WasClient.ConnectionModels.Messages.Received;
using WasClient.ConnectionModels.Messages.Received.Objects;
using Xunit;

namespace Welralin.Tests.Was
{
    public class WasMessageParserTests
    {
        [Fact]
        public void DataMessageSplitsInstrumentsFromStatistics()
        {
            // One payload holds an instrument entry keyed by market and ISIN, and a statistics
            // entry keyed by market plus "stat". Each must end up in its own dictionary.
            var message = (Data)ReceivedMessageParser.ProcessMessageData(
                "{\"op\":\"data\",\"data\":{\"XNAS:US0378331005\":{\"data3\":{\"t\":1700000000,\"p\":231.5,\"v\":7}," +
                "\"trades\":[{\"t\":1700000000,\"p\":231.5,\"v\":7,\"n\":3}],\"offers\":{\"ap\":[],\"as\":[],\"bp\":[231.4],\"bs\":[5]}," +
                "\"lastTradeNo\":4,\"status\":\"O\"}," +
                "\"XNASstat\":{\"up\":{\"ct\":2},\"gainers\":[{\"isin\":\"US0378331005\",\"chg\":1.5}]}}}");

            var instrument = message.Instruments.Single();
            Assert.Equal("XNAS:US0378331005", instrument.Key);
            Assert.Equal(231.5, instrument.Value.data3.Price);
            // Trade times are Unix seconds converted to UTC DateTime values.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).UtcDateTime, instrument.Value.trades[0].TransactionTime);
            Assert.Equal(3, instrument.Value.trades[0].RecordNumber);
            // A book with no sell offers: its empty arrays are null, and the fields after them are read.
            Assert.Null(instrument.Value.offers.Sell);
            Assert.Equal(new[] { 231.4 }, instrument.Value.offers.Buy);
            Assert.Equal(4, instrument.Value.lastTradeNo);
            Assert.Equal("O", instrument.Value.status);
            // The statistics entry keeps its original key, and its nested counters are read.
            var statistics = message.Statistics.Single();
            Assert.Equal("XNASstat", statistics.Key);
            Assert.Equal(2, statistics.Value.up.ct);
        }

        [Fact]
        public void StepTableIsEitherRangesOrAnId()
        {
            // The same pt field is an array of ranges for one instrument and a string for the
            // other.
            var list = (InstrumentList)ReceivedMessageParser.ProcessMessageData(
                "{\"op\":\"instrumentList\",\"instrumentList\":{\"XNAS:A\":{\"isin\":\"A\",\"pt\":[{\"min\":0,\"max\":10,\"tick\":0.01}]},\"XNAS:B\":{\"isin\":\"B\",\"pt\":\"T7\"}}}");

            var ranges = list.instrumentList["XNAS:A"];
            // Exactly one of StepId and StepArray is set for each instrument: ranges leave the id
            // null, and a string id leaves the array null.
            Assert.Null(ranges.StepId);
            Assert.Equal(0.01, ranges.StepArray.Single().tick);
            Assert.Equal("T7", list.instrumentList["XNAS:B"].StepId);
            Assert.Null(list.instrumentList["XNAS:B"].StepArray);
        }

        [Fact]
        public void UnknownOpIsRejected()
        {
            // An op value with no handler throws NotImplementedException.
            Assert.Throws<NotImplementedException>(() => ReceivedMessageParser.ProcessMessageData("{\"op\":\"noSuchOp\"}"));
            // A message with no op field at all throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ReceivedMessageParser.ProcessMessageData("{\"source\":\"XNAS\"}"));
        }
    }
}

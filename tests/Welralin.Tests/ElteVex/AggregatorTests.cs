/*
 * Feeds ticks one at a time to an Aggregator and checks where the candles it writes into the
 * output lists start and end. Candles makes empty lists for one interval and multiplicity, Tick
 * wraps a single time, value and volume in a Record and returns what AggregateRecord reports, and
 * AssertCandle reads one candle back by index. In these tests AggregateRecord returns false when a
 * tick opens a new candle and true otherwise.
 */
using System;
using System.Collections.Generic;
using ElteVex;
using ElteVex.Containers;
using ElteVex.Enums;
using ElteVex.Provider.Aggregator;
using Xunit;
using Record = ElteVex.Containers.Record;

namespace Welralin.Tests.ElteVex
{
    /// <summary>
    /// Ticks (time, value, volume) streamed through the Aggregator into candles.
    /// </summary>
    public class AggregatorTests
    {
        static AggregatorParams Candles(Interval interval, ushort multiplicity)
        {
            return new AggregatorParams
            {
                OutputIntervalData = new IntervalData(interval, multiplicity),
                Times = new List<DateTime>(),
                Opens = new List<double>(),
                Maxs = new List<double>(),
                Mins = new List<double>(),
                Values = new List<double>(),
                Volumes = new List<double>(),
            };
        }

        static bool Tick(Aggregator aggregator, string time, double value, double volume)
        {
            var record = new Record();
            record.Init(new[] { SeriesId.Value, SeriesId.Volume });
            record.SetTime(DateTime.Parse(time));
            record.SetValue(value);
            record.SetVolume(volume);
            return aggregator.AggregateRecord(record);
        }

        static void AssertCandle(AggregatorParams c, int i, double open, double max, double min, double close, double volume)
        {
            // Comparing the five values as one array shows all of them when any differs.
            Assert.Equal(new[] { open, max, min, close, volume }, new[] { c.Opens[i], c.Maxs[i], c.Mins[i], c.Values[i], c.Volumes[i] });
        }

        [Fact]
        public void FiveMinuteCandlesSplitOnTheBoundary()
        {
            var candles = Candles(Interval.Minute, 5);
            var aggregator = new Aggregator(candles);

            // With a multiplicity of 5, 09:59:59 falls in the 09:55 bucket and 10:00:00 starts the
            // next one, so both ticks return false.
            Assert.False(Tick(aggregator, "2024-03-04 09:59:59", 7, 1));  // 09:55 candle
            Assert.False(Tick(aggregator, "2024-03-04 10:00:00", 10, 1)); // 10:00 candle opens
            Assert.True(Tick(aggregator, "2024-03-04 10:02:00", 12, 2));
            Assert.True(Tick(aggregator, "2024-03-04 10:04:59", 9, 3));   // last second of 10:00
            Assert.False(Tick(aggregator, "2024-03-04 10:05:00", 11, 4)); // 10:05 candle opens

            Assert.Equal(3, candles.Times.Count);
            AssertCandle(candles, 0, 7, 7, 7, 7, 1);
            // The 10:00 candle: open 10, max 12, min 9, close 9 from its last tick, and volume
            // 1+2+3 = 6.
            AssertCandle(candles, 1, 10, 12, 9, 9, 6);
            AssertCandle(candles, 2, 11, 11, 11, 11, 4);
            // A candle's time is the time of its latest tick, not the start of its bucket.
            Assert.Equal(DateTime.Parse("2024-03-04 10:04:59"), candles.Times[1]);
        }

        [Fact]
        public void DayCandlesSplitAtMidnightAndNewYear()
        {
            var candles = Candles(Interval.Day, 1);
            var aggregator = new Aggregator(candles);

            Tick(aggregator, "2023-12-31 09:00:00", 5, 1);
            Tick(aggregator, "2023-12-31 23:59:59", 6, 1);
            Tick(aggregator, "2024-01-01 00:00:00", 4, 2); // new year: a new candle
            Tick(aggregator, "2024-01-01 16:00:00", 8, 2);
            // Ticks on the same date join one candle and a date change opens the next one; the
            // middle candle has open 4, close 8 and volume 2+2 = 4.
            Tick(aggregator, "2024-01-02 00:00:00", 3, 5); // midnight: a new candle

            Assert.Equal(3, candles.Times.Count);
            AssertCandle(candles, 0, 5, 6, 5, 6, 2);
            AssertCandle(candles, 1, 4, 8, 4, 8, 4);
            AssertCandle(candles, 2, 3, 3, 3, 3, 5);
        }

        [Fact]
        public void OlderTickIsIgnored()
        {
            var candles = Candles(Interval.Minute, 1);
            var aggregator = new Aggregator(candles);

            Tick(aggregator, "2024-03-04 10:00:30", 10, 1);
            // A tick older than the previous one still returns true but changes nothing: the
            // candle keeps 10 and volume 1.
            Assert.True(Tick(aggregator, "2024-03-04 10:00:10", 99, 50));

            Assert.Single(candles.Times);
            AssertCandle(candles, 0, 10, 10, 10, 10, 1);
        }
    }
}

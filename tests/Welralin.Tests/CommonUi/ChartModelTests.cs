/*
 * Feeds single trades into a ChartModel built for value and volume series and checks the series it
 * builds. Model sets the interval and its multiplicity through SubscribeParams and calls InitModel
 * before any data is added. Trade wraps one trade, with its time, value and volume, in a Record
 * for AddData.
 */
using System;
using ElteVex;
using ElteVex.Containers;
using ElteVex.Enums;
using ElteVex.Provider;
using Welralin.CommonUi.Charts;
using Xunit;
using Record = ElteVex.Containers.Record;

namespace Welralin.Tests.CommonUi
{
    public class ChartModelTests
    {
        static ChartModel Model(Interval interval, ushort multiplicity)
        {
            var model = new ChartModel(new SubscribeParams
            {
                SubscribeDataTypeAndInterval = new SubscribeDataTypeAndInterval { IntervalData = new IntervalData(interval, multiplicity) }
            });
            model.InitModel(new[] { SeriesId.Value, SeriesId.Volume });
            return model;
        }

        static void Trade(ChartModel model, string time, double value, double volume)
        {
            var record = new Record();
            record.Init(new[] { SeriesId.Value, SeriesId.Volume });
            record.SetTime(DateTime.Parse(time));
            record.SetValue(value);
            record.SetVolume(volume);
            model.AddData(ref record);
        }

        /// <summary>
        /// Worked example with five-minute candles. The trades at 10:00, 10:02 and 10:04:59 fall in
        /// the 10:00 candle: open 10, high 12, low 9, close 9, volume 1+2+3 = 6. The 10:05:00 trade
        /// starts the second candle on its own. The 10:03 trade is older than the last one and is
        /// dropped, so the first candle keeps its values and the count stays 2.
        /// </summary>
        [Fact]
        public void TradesBecomeFiveMinuteCandlesAndLateTradesAreDropped()
        {
            var model = Model(Interval.Minute, 5);

            Trade(model, "2024-03-04 10:00:00", 10, 1);
            Trade(model, "2024-03-04 10:02:00", 12, 2);
            Trade(model, "2024-03-04 10:04:59", 9, 3);
            Trade(model, "2024-03-04 10:05:00", 11, 4);
            Trade(model, "2024-03-04 10:03:00", 50, 9); // older than the last trade

            Assert.Equal(2, model.RecordCount);
            Assert.Equal(new double[] { 10, 11 }, model.OpenSeries);
            Assert.Equal(new double[] { 12, 11 }, model.MaxSeries);
            Assert.Equal(new double[] { 9, 11 }, model.MinSeries);
            Assert.Equal(new double[] { 9, 11 }, model.ValueSeries);
            Assert.Equal(new double[] { 6, 4 }, model.VolumeSeries);
            // The second candle's start, 10:05:00, comes out as 100500: hours, minutes and
            // seconds, two digits each.
            Assert.Equal(100500, model.TimeAsInt(1));
        }

        /// <summary>
        /// On a tick chart each trade is its own record, and no open series is built, only value
        /// and volume.
        /// </summary>
        [Fact]
        public void TickChartKeepsEveryTrade()
        {
            var model = Model(Interval.Tick, 1);

            Trade(model, "2024-03-04 10:00:00", 10, 1);
            Trade(model, "2024-03-04 10:00:01", 12, 2);

            Assert.Equal(new double[] { 10, 12 }, model.ValueSeries);
            Assert.Null(model.OpenSeries);
        }
    }
}

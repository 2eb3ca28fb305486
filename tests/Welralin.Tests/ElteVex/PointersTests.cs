using System.Collections.Generic;
using ElteVex.Pointers;
using Xunit;

namespace Welralin.Tests.ElteVex
{
    /// <summary>
    /// Indicators built through PointerFactory on the closes 1, 3, 2, 6, 4, 8. Outputs are aligned
    /// with the input (index i = bar i), NaN before the first full window.
    /// </summary>
    public class PointersTests
    {
        const double N = double.NaN;

        static List<double> Closes()
        {
            return new List<double> { 1, 3, 2, 6, 4, 8 };
        }

        static PointerBase Create(PointerType.PointerTypeValue type, List<double> closes, params double[] paramValues)
        {
            var description = PointerFactory.CreateDescription(type);
            for (int i = 0; i < paramValues.Length; i++)
            {
                description.ChangeParamValue(i, paramValues[i]);
            }
            var pointer = PointerFactory.CreatePointer(description);
            Assert.True(pointer.Init(new InputSeries { Close = closes }));
            pointer.Calculate(closes.Count);
            return pointer;
        }

        static void AssertSeries(double[] expected, List<double> actual)
        {
            Assert.Equal(expected.Length, actual.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                if (double.IsNaN(expected[i]))
                    Assert.True(double.IsNaN(actual[i]), $"index {i}: {actual[i]}");
                else
                    Assert.Equal(expected[i], actual[i], 4);
            }
        }

        [Fact]
        public void Sma3()
        {
            // (1+3+2)/3 = 2, (3+2+6)/3 = 3.6667, (2+6+4)/3 = 4, (6+4+8)/3 = 6
            var sma = Create(PointerType.PointerTypeValue.SMA, Closes(), 3);
            AssertSeries(new[] { N, N, 2, 11 / 3.0, 4, 6 }, sma.OutputSeries(0));
        }

        [Fact]
        public void Ema3()
        {
            // Seed = SMA of the first 3 = 2; k = 2/(3+1) = 0.5:
            // 6*0.5 + 2*0.5 = 4, 4*0.5 + 4*0.5 = 4, 8*0.5 + 4*0.5 = 6
            var ema = Create(PointerType.PointerTypeValue.EMA, Closes(), 3);
            AssertSeries(new[] { N, N, 2, 4, 4, 6 }, ema.OutputSeries(0));
            // A chart's moving-average slot set to EMA averages the same way.
            AssertSeries(new[] { N, N, 2, 4, 4, 6 }, Create(PointerType.PointerTypeValue.MA1EMA, Closes(), 3).OutputSeries(0));
        }

        [Fact]
        public void Rsi3()
        {
            // Changes +2 -1 +4 -2 +4. First 3: avg gain 6/3 = 2, avg loss 1/3, RS 6 -> 100-100/7.
            // Wilder: gain (2*2+0)/3 = 4/3, loss (2/3+2)/3 = 8/9, RS 1.5 -> 60.
            // gain (8/3+4)/3 = 20/9, loss (16/9)/3 = 16/27, RS 3.75 -> 100-100/4.75.
            var rsi = Create(PointerType.PointerTypeValue.RSI, Closes(), 3);
            AssertSeries(new[] { N, N, N, 100 - 100 / 7.0, 60, 100 - 100 / 4.75 }, rsi.OutputSeries(0));
            // Gains and no losses: RS is infinite, so RSI is 100.
            AssertSeries(new[] { N, N, N, 100, 100 }, Create(PointerType.PointerTypeValue.RSI, new List<double> { 1, 2, 3, 4, 5 }, 3).OutputSeries(0));
        }

        [Fact]
        public void Macd_2_3_2()
        {
            // Fast EMA2 (k 2/3) from SMA(1,3) = 2: 2, 2, 14/3, 38/9, 182/27.
            // Slow EMA3 (k 1/2) from SMA(1,3,2) = 2: 2, 4, 4, 6.
            // MACD = fast - slow from bar 2: 0, 2/3, 2/9, 20/27.
            // Signal = EMA2 of MACD seeded with (0 + 2/3)/2 = 1/3: 1/3, 7/27, 47/81.
            // Histogram = MACD - signal: 1/3, -1/27, 13/81.
            var macd = Create(PointerType.PointerTypeValue.MACD, Closes(), 2, 3, 2);
            AssertSeries(new[] { N, N, 0, 2 / 3.0, 2 / 9.0, 20 / 27.0 }, macd.OutputSeries(0));
            AssertSeries(new[] { N, N, N, 1 / 3.0, 7 / 27.0, 47 / 81.0 }, macd.OutputSeries(1));
            AssertSeries(new[] { N, N, N, 1 / 3.0, -1 / 27.0, 13 / 81.0 }, macd.OutputSeries(2));
        }

        [Fact]
        public void Bollinger3x2()
        {
            // Middle = SMA3. Band = 2 * population standard deviation of the window:
            // [1,3,2] mean 2, var 2/3; [3,2,6] mean 11/3, var 26/9; [2,6,4] mean 4, var 8/3;
            // [6,4,8] mean 6, var 8/3.
            var bands = Create(PointerType.PointerTypeValue.BBANDS, Closes(), 3, 2);
            double[] mid = { 2, 11 / 3.0, 4, 6 };
            double[] sd = { System.Math.Sqrt(2 / 3.0), System.Math.Sqrt(26 / 9.0), System.Math.Sqrt(8 / 3.0), System.Math.Sqrt(8 / 3.0) };
            AssertSeries(new[] { N, N, mid[0] + 2 * sd[0], mid[1] + 2 * sd[1], mid[2] + 2 * sd[2], mid[3] + 2 * sd[3] }, bands.OutputSeries(0));
            AssertSeries(new[] { N, N, mid[0], mid[1], mid[2], mid[3] }, bands.OutputSeries(1));
            AssertSeries(new[] { N, N, mid[0] - 2 * sd[0], mid[1] - 2 * sd[1], mid[2] - 2 * sd[2], mid[3] - 2 * sd[3] }, bands.OutputSeries(2));
        }

        [Theory]
        [InlineData(PointerType.PointerTypeValue.SMA)]
        [InlineData(PointerType.PointerTypeValue.EMA)]
        [InlineData(PointerType.PointerTypeValue.RSI)]
        public void NewBarUpdatesLikeFullCalculation(PointerType.PointerTypeValue type)
        {
            // The chart appends a bar and calls CalculateLast; the result must equal a full pass.
            var closes = Closes();
            var pointer = Create(type, closes, 3);
            closes.Add(5);
            pointer.CalculateLast(closes.Count);

            var full = Create(type, new List<double>(closes), 3);
            AssertSeries(full.OutputSeries(0).ToArray(), pointer.OutputSeries(0));
        }

        [Fact]
        public void LastBarChangeAndNewBarUpdateUltimateOscillatorLikeFullCalculation()
        {
            // A live tick changes the last bar in place and the chart calls CalculateLast with the
            // same length, then a new bar comes; ULTOSC(2,3,4) must then equal a full pass.
            static PointerBase UltOsc(List<double> max, List<double> min, List<double> closes)
            {
                var description = PointerFactory.CreateDescription(PointerType.PointerTypeValue.ULTOSC);
                description.ChangeParamValue(0, 2);
                description.ChangeParamValue(1, 3);
                description.ChangeParamValue(2, 4);
                var pointer = PointerFactory.CreatePointer(description);
                Assert.True(pointer.Init(new InputSeries { Max = max, Min = min, Close = closes }));
                pointer.Calculate(closes.Count);
                return pointer;
            }
            var max = new List<double> { 2, 4, 3, 7, 5, 9, 6 };
            var min = new List<double> { 1, 2, 1, 5, 3, 6, 4 };
            var closes = new List<double> { 1, 3, 2, 6, 4, 8, 5 };
            var pointer = UltOsc(max, min, closes);
            closes[6] = 4.5;
            min[6] = 3.5;
            pointer.CalculateLast(closes.Count);
            max.Add(7);
            min.Add(4);
            closes.Add(6);
            pointer.CalculateLast(closes.Count);

            var full = UltOsc(new List<double>(max), new List<double>(min), new List<double>(closes));
            AssertSeries(full.OutputSeries(0).ToArray(), pointer.OutputSeries(0));
        }
    }
}

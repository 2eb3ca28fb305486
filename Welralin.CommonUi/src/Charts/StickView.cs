/*
 * Draws a series as vertical sticks, one line from the bottom edge up to each filled pixel's Close
 * height. Aggregation samples the main series into the pixel array with the same stride rule as
 * the line view. The NormalizeSerie override adjusts the scale before the parent mapping runs.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;

namespace Welralin.CommonUi.Charts
{
    public class StickView : SeriesView
    {
        internal StickView(int size, List<double> mainSeries, SeriesView.Colors colors, Boolean addValue) : base(SeriesView.ViewType.Stick, size, mainSeries, colors)
        {
            // This check runs after the base constructor has already stored the list.
            if (mainSeries == null)
            {
                throw new ArgumentNullException("mainSeries");
            }
        }

        protected override void OnAggregateSeries()
        {
            int averageRecordCountInPixel = Math.Max(1, GetAverageRecordCountInPixel());

            int i = 0;

            // Stride sampling into pixel columns; the first record that reaches a pixel sets it.
            for (i = _aggregationParams.FirstIndex; i < _aggregationParams.BoundaryIndex; i += averageRecordCountInPixel)
            {
                Int32 ohlcIndex = CalculateOhlcIndex(i);

                if (!_serieOhlc[ohlcIndex].IsFilled)
                {
                    _serieOhlc[ohlcIndex].AggregateValue((Single)_mainSeries[i], i);
                }
            }

            // When records were skipped, the last visible record is added to the final pixel so
            // the rightmost stick shows the latest value.
            if (averageRecordCountInPixel > 1 && i >= _aggregationParams.BoundaryIndex)
            {
                int lastValueIndex = _aggregationParams.BoundaryIndex - 1;
                _serieOhlc[_serieOhlc.Length - 1].AggregateValue((float)_mainSeries[lastValueIndex], lastValueIndex);
            }
        }

        internal override void OnDraw(SeriesView.DrawSeriesViewArguments drawArgs)
        {
            if (_aggregationParams.DisplayCount > 0)
            {
                // In a line list each pair of vertices is a separate stick.
                drawArgs.batch.BeginPrimitive(PrimitiveType.LineList);
                for (int i = 0; i < _serieOhlc.Length; i++)
                {
                    Ohlc ohlc = _serieOhlc[i];

                    if (ohlc.IsFilled)
                    {
                        float relativeCloseValue = drawArgs.bottomLeft.Y - ohlc.Close;
                        drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, drawArgs.bottom), _colors.MainColor.Value);
                        drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeCloseValue), _colors.MainColor.Value);
                    }
                }
            }
        }

        internal override void NormalizeSerie(float mul, float add)
        {
            if (_aggregationParams.DisplayCount == 0)
            {
                return;
            }

            float min, max;
            Boolean forceMinMaxToOneIteration = false;

            GetMinMaxFromOhlc(out min, out max);
            // A varying range maps its smallest value to add + 3 instead of add.
            if (min != max)
            {
                add += 3.0f;
            }
            else if (min == 0)
            {
                forceMinMaxToOneIteration = true;
            }

            NormalizeSerie(min, max, mul, add);
            // An all-zero range is still normalized, then DisplayCount is set to 0. OnDraw then
            // draws nothing and later NormalizeSerie calls return early until the next
            // AggregateSeries. A flat non-zero range is drawn at mid-height.
            if (forceMinMaxToOneIteration)
            {
                _aggregationParams.DisplayCount = 0;
            }
        }
    }
}

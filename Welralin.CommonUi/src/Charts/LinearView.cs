/*
 * Draws a series as a line chart with one column per pixel. OnAggregateSeries samples the visible
 * records into the pixel-sized Ohlc array that SeriesView.AggregateSeries has prepared. OnDraw
 * then reads the Close heights from that array. It draws a dot per filled pixel when only one
 * record is visible, and otherwise a polyline with an optional filled area under it. Aggregation
 * and NormalizeSerie must both run before OnDraw, because drawing treats every Ohlc value as a
 * pixel height above bottomLeft.Y.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Core;

namespace Welralin.CommonUi.Charts
{
    public class LinearView : SeriesView
    {
        internal LinearView(int size, List<double> mainSeries, SeriesView.Colors colors) : base(SeriesView.ViewType.Linear, size, mainSeries, colors)
        {
        }

        /// <summary>
        /// When open, min and max lists are all given, HasAggregationSeries is true and aggregation
        /// passes all four values into each pixel.
        /// </summary>
        internal LinearView(int size, List<double> mainSeries, List<double> openSeries, List<double> minSeries, List<double> maxSeries, SeriesView.Colors colors) : base(SeriesView.ViewType.Linear, size, mainSeries, openSeries, minSeries, maxSeries, colors)
        {
        }

        protected override void OnAggregateSeries()
        {
            // An empty visible window leaves every pixel unfilled.
            if (_aggregationParams.FirstIndex == _aggregationParams.BoundaryIndex)
            {
                return;
            }

            // This is the number of records stepped over per sample. With 1200 visible records
            // over 300 pixels the element width is 0.25 and the stride is 4. When pixels outnumber
            // records the quotient truncates to 0, and Math.Max raises it to 1.
            Int32 averageRecordCountInPixel = Math.Max(1, GetAverageRecordCountInPixel());

            Int32 i = 0;

            if (HasAggregationSeries)
            {
                // Each sampled record lands in pixel CalculateOhlcIndex(i). With stride 4, width
                // 0.25 and Movement 0, record 1196 maps to 1196 * 0.25 + 0.125 = 299. Only the
                // first record that reaches an unfilled pixel sets it.
                for (i = _aggregationParams.FirstIndex; i < _aggregationParams.BoundaryIndex; i += averageRecordCountInPixel)
                {
                    Int32 ohlcIndex = CalculateOhlcIndex(i);

                    if (!_serieOhlc[ohlcIndex].IsFilled)
                    {
                        _serieOhlc[ohlcIndex].AggregateValue((Single)_mainSeries[i], (Single)_openSeries[i], (Single)_minSeries[i], (Single)_maxSeries[i], i);
                    }
                }
                // When records were skipped, the last visible record (BoundaryIndex - 1) may never
                // have been sampled, so it is aggregated into the final pixel to make the line end
                // at the latest value. For example, stride 4 over 1200 records samples up to
                // record 1196 and adds record 1199 here.
                if (averageRecordCountInPixel > 1 && i >= _aggregationParams.BoundaryIndex)
                {
                    Int32 lastValueIndex = _aggregationParams.BoundaryIndex - 1;
                    _serieOhlc[_serieOhlc.Length - 1].AggregateValue((Single)_mainSeries[lastValueIndex], (Single)_openSeries[lastValueIndex], (Single)_minSeries[lastValueIndex], (Single)_maxSeries[lastValueIndex], lastValueIndex);
                }
            }
            else
            {
                // This uses the same stride sampling as above, passing only the main value.
                for (i = _aggregationParams.FirstIndex; i < _aggregationParams.BoundaryIndex; i += averageRecordCountInPixel)
                {
                    Int32 ohlcIndex = CalculateOhlcIndex(i);

                    if (!_serieOhlc[ohlcIndex].IsFilled)
                    {
                        _serieOhlc[ohlcIndex].AggregateValue((Single)_mainSeries[i], i);
                    }
                }

                if (averageRecordCountInPixel > 1 && i >= _aggregationParams.BoundaryIndex)
                {
                    Int32 lastValueIndex = _aggregationParams.BoundaryIndex - 1;
                    _serieOhlc[_serieOhlc.Length - 1].AggregateValue((Single)_mainSeries[lastValueIndex], lastValueIndex);
                }

            }


        }

        internal override void OnDraw(SeriesView.DrawSeriesViewArguments drawArgs)
        {
            // A single visible record cannot form a line segment, so each filled pixel gets a dot
            // instead.
            if (_aggregationParams.DisplayCount == 1)
            {
                for (Int32 i = 0; i < _serieOhlc.Length; i++)
                {
                    Ohlc ohlc = _serieOhlc[i];
                    if (ohlc.IsFilled)
                    {
                        // After NormalizeSerie, Ohlc values are heights in pixels above the bottom
                        // edge. Screen Y grows downward, hence the subtraction.
                        Single relativeValue = drawArgs.bottomLeft.Y - ohlc.Close;
                        DrawDot(drawArgs.batch, new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.MainColor.Value);
                    }
                }
                return;
            }
            else if (_aggregationParams.DisplayCount > 1)
            {
                // More than one record draws a polyline through the Close heights. With
                // DisplayCount 0 neither branch runs and nothing is drawn.
                DrawBaseOnCloseOnly(drawArgs);
            }
        }

        /// <summary>
        /// This variant pushes four vertices per column (open, high, low, close), so the polyline
        /// traces each pixel's full range. The fill pushes a bottom/open pair and a bottom/close
        /// pair per column.
        /// </summary>
        private void DrawBaseOnOHLC(SeriesView.DrawSeriesViewArguments drawArgs)
        {
            if (_colors.FulfillmentColor != null)
            {
                drawArgs.batch.BeginPrimitive(PrimitiveType.TriangleStrip);
                for (Int32 i = 0; i < _serieOhlc.Length; i++)
                {
                    Ohlc ohlc = _serieOhlc[i];
                    if (ohlc.IsFilled)
                    {
                        Single relativeValue = drawArgs.bottomLeft.Y - ohlc.Open;
                        drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, drawArgs.bottom), _colors.FulfillmentColor.Value);
                        drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.FulfillmentColor.Value);

                        relativeValue = drawArgs.bottomLeft.Y - ohlc.Close;
                        drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, drawArgs.bottom), _colors.FulfillmentColor.Value);
                        drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.FulfillmentColor.Value);
                    }

                }
                drawArgs.batch.Flush();
            }

            drawArgs.batch.BeginPrimitive(PrimitiveType.LineStrip);

            for (Int32 i = 0; i < _serieOhlc.Length; i++)
            {
                Ohlc ohlc = _serieOhlc[i];
                if (ohlc.IsFilled)
                {
                    Single relativeValue = ohlc.Open;
                    relativeValue = drawArgs.bottomLeft.Y - relativeValue;
                    drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.MainColor.Value);

                    relativeValue = ohlc.High;
                    relativeValue = drawArgs.bottomLeft.Y - relativeValue;
                    drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.MainColor.Value);

                    relativeValue = ohlc.Low;
                    relativeValue = drawArgs.bottomLeft.Y - relativeValue;
                    drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.MainColor.Value);

                    relativeValue = ohlc.Close;
                    relativeValue = drawArgs.bottomLeft.Y - relativeValue;
                    drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.MainColor.Value);
                }
            }
            drawArgs.batch.Flush();
        }
        private void DrawBaseOnCloseOnly(SeriesView.DrawSeriesViewArguments drawArgs)
        {
            // The fill is optional: without a FulfillmentColor only the line is drawn.
            if (_colors.FulfillmentColor != null)
            {
                // A bottom vertex and a value vertex for each filled column make the triangle
                // strip cover the area between the curve and drawArgs.bottom.
                drawArgs.batch.BeginPrimitive(PrimitiveType.TriangleStrip);
                for (Int32 i = 0; i < _serieOhlc.Length; i++)
                {
                    Ohlc ohlc = _serieOhlc[i];
                    if (ohlc.IsFilled)
                    {
                        Single relativeValue = drawArgs.bottomLeft.Y - ohlc.Close;
                        drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, drawArgs.bottom), _colors.FulfillmentColor.Value);
                        drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.FulfillmentColor.Value);
                    }
                }
                drawArgs.batch.Flush();
            }

            drawArgs.batch.BeginPrimitive(PrimitiveType.LineStrip);
            // Unfilled pixels are skipped, so the strip joins neighbouring filled columns
            // directly. With 300 pixels and 100 records the filled columns are 1, 4, 7 and so on,
            // and straight segments span the gaps.
            for (Int32 i = 0; i < _serieOhlc.Length; i++)
            {
                Ohlc ohlc = _serieOhlc[i];
                if (ohlc.IsFilled)
                {
                    Single relativeValue = drawArgs.bottomLeft.Y - ohlc.Close;
                    drawArgs.batch.PushVertex(new Vector2(drawArgs.bottomLeft.X + i, relativeValue), _colors.MainColor.Value);
                }
            }
            drawArgs.batch.Flush();
        }

        /// <summary>
        /// Draws a filled diamond of radius 6 UI units centred at position.
        /// </summary>
        protected void DrawDot(AdvancedDrawBatch batch, Vector2 position, Color color)
        {
            batch.BeginPrimitive(PrimitiveType.TriangleStrip);

            Vector2 dotSpan = new Vector2(0f, 6f * (float)UiUnit.Unit);

            int round = 4;

            // round = 4 gives a step of π/2, so i = 0..4 visits 0°, 90°, 180°, 270° and 360°; the
            // last point repeats the first and closes the shape.
            float r = (float)System.Math.PI / (round / 2f);

            for (int i = 0; i <= round; i++)
            {
                float rad = r * i;

                Vector2 vect = Vector2.Transform(dotSpan, Matrix.CreateRotationZ(rad));

                // Alternating the centre with a rim point makes every other strip triangle a wedge
                // from the centre, so the strip acts like a fan.
                batch.PushVertex(position, color);
                batch.PushVertex(position + vect, color);
            }

            batch.Flush();
        }
    }
}

/*
 * Base for a chart series view. It holds four parallel source series: main, open, min and max.
 * PrepareToAggregation chooses a bucket step, and OnAggregateSeries adds the records into
 * _serieOhlc buckets. RecalculateSerieMinMax finds the extremes, NormalizeSerie rescales the
 * filled buckets, and subclasses draw the result in OnDraw. ClearGeneratedData resets the
 * generated state.
 */
using System;
using Sitana.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.Charts
{

    internal abstract class SeriesView
    {
        static internal float Bottom { get { return 0.10f; } }
        static internal float Top { get { return 0.90f; } }

        internal enum ViewType
        {
            UNKNOWN,
            Line,
            CloseLine,
            ShadowArea,
            CandleStick,
            ColumnWithBase
        }

        internal struct Colors
        {
            internal ColorWrapper MainColor;
            internal ColorWrapper ShadowMainColor;
            internal ColorWrapper ShadowSecondaryColor;
            internal ColorWrapper DecreaseColor;
            internal ColorWrapper IncreaseColor;
            internal ColorWrapper BetweenTextColor;
            internal ColorWrapper BetweenTextBackgroundColor;
            internal ColorWrapper DecreaseTextColor;
            internal ColorWrapper IncreaseTextColor;
            internal ColorWrapper DecreaseTextBackgroundColor;
            internal ColorWrapper IncreaseTextBackgroundColor;
        }

        internal struct PaintExtremityValuesArguments
        {
            internal AdvancedDrawBatch batch;
            internal Vector2 bottomLeft;
            internal float axisHeight;
            internal float timeAxisHeight;
            internal UiFont axisFont;
            internal int precision;
        }

        internal struct DrawSeriesViewArguments
        {
            internal AdvancedDrawBatch batch;
            internal Vector2 bottomLeft;
        }

        /// <summary>
        /// stepSize, FirstIndex, BoundaryIndex and DisplayCount drive aggregation. DisplayCount 0
        /// means nothing is shown, and the normalize and draw methods check for it.
        /// </summary>
        protected struct AggregationParams
        {
            internal int stepSize;
            internal float minVal;
            internal float multip;
            internal float add;
            internal int FirstIndex;
            internal int BoundaryIndex;
            internal int DisplayCount;
            internal Candle[] serieOhlc;
        }


        private static float MinLineThikness = 2.0f;

        protected float _elementWidth = 0.0f;


        protected bool _valuesOnTheRight = false;

        float _leastValue = 0;
        float _mostValue = 0;

        /// <summary>
        /// The four lists are shared, not copied, and are read by the same index, so they must be
        /// equally long over the aggregated range.
        /// </summary>
        protected List<double> _mainSeries;
        protected List<double> _openSeries;
        protected List<double> _minSeries;
        protected List<double> _maxSeries;
        protected Colors _colors;
        protected Ohlc[] _serieOhlc;
        protected ViewType _viewType = ViewType.UNKNOWN;
        protected AggregationParams _aggregationParams = new AggregationParams();

        internal SeriesView(ViewType viewType, int size, List<double> mainSeries, List<double> openSeries, List<double> minSeries, List<double> maxSeries, Colors colors)
        {
            _viewType = viewType;
            _mainSeries = mainSeries;
            _openSeries = openSeries;
            _minSeries = minSeries;
            _maxSeries = maxSeries;
            _colors = colors;
            _serieOhlc = new Ohlc[size];
        }

        internal abstract void OnDraw(DrawSeriesViewArguments drawArgs);

        internal virtual void ClearGeneratedData()
        {
            _elementWidth = 0.0f;
        }

        internal void RecalculateSerieMinMax()
        {
            // The extremes start at opposite limits so that any filled bucket replaces them; with
            // no filled bucket they keep these limits.
            _leastValue = float.MaxValue;
            _mostValue = float.MinValue;

            if (_serieOhlc == null)
            {
                return;
            }

            foreach (Ohlc candle in _serieOhlc)
            {
                if (candle.IsFilled)
                {
                    candle.CalculateMinMax(ref _leastValue, ref _mostValue);
                }
            }
        }

        internal virtual void NormalizeSerie(float minVal, float maxVal, float mul, float add)
        {
            // With nothing displayed, _serieOhlc may be null, so this returns before looping.
            if (_aggregationParams.DisplayCount == 0)
            {
                return;
            }

            foreach (Ohlc candle in _serieOhlc)
            {
                if (candle.IsFilled)
                {
                    candle.Normalize(minVal, mul, add);
                }
            }
        }

        protected virtual bool PrepareToAggregation(int newSize, int firstIndex, int recordDisplayCount)
        {
            // Clearing the buckets and DisplayCount makes the normalize and draw paths skip this
            // view.
            if (recordDisplayCount == 0)
            {
                _serieOhlc = null;
                _aggregationParams.DisplayCount = 0;
                return false;
            }

            if (_serieOhlc == null || _serieOhlc.Length != newSize)
            {
                _serieOhlc = new Ohlc[newSize];
            }

            // Records per bucket, rounded up; for example 250 records into 100 buckets gives a
            // step of 3.
            _aggregationParams.stepSize = (int)Math.Ceiling(recordDisplayCount / (double)newSize);

            int i = firstIndex;

            // Advances to the first multiple of the step at or after firstIndex: from 10 with step
            // 3, this gives 12.
            while (i % _aggregationParams.stepSize != 0)
            {
                i++;
            }

            _aggregationParams.BoundaryIndex = i;
            _aggregationParams.FirstIndex = firstIndex;
            _aggregationParams.DisplayCount = recordDisplayCount;
            return true;
        }

        protected int CalculateOhlcIndex(int seriesIndex)
        {
            // Offset from FirstIndex divided by the step, truncated; with FirstIndex 10 and step
            // 3, record 14 goes to bucket 1.
            return (seriesIndex - _aggregationParams.FirstIndex) / _aggregationParams.stepSize;
        }

        protected virtual void OnAggregateSeries()
        {
            for (int i = _aggregationParams.FirstIndex; i < _aggregationParams.BoundaryIndex; i++)
            {
                _serieOhlc[CalculateOhlcIndex(i)].AggregateValue((float)_mainSeries[i], (float)_openSeries[i], (float)_minSeries[i], (float)_maxSeries[i], i);
            }
        }

        static internal void CalculateNormalizeIngredients(float minVal, float maxVal, ref float mul, ref float add, out float factor, out float @base)
        {
            factor = (maxVal - minVal) * mul;
            // An overflowing range, such as minVal float.MaxValue against maxVal float.MinValue,
            // would give infinity, so the factor drops to 0.
            if (float.IsInfinity(factor))
            {
                factor = 0.0f;
            }

            @base = float.IsInfinity(minVal) ? 0.0f : minVal;

            // Folds the base into the offset for the caller; with minVal 100, mul 2 and add 10,
            // add becomes -190.
            add -= @base * mul;
        }
    }
}

/*
 * Aggregated OHLC buckets become drawable chart elements, one per bucket, of a struct type chosen
 * by the subclass. After the base class fills _serieOhlc, OnAggregateSeries gives each filled
 * bucket's element its coordinates. NormalizeSerie then rescales those coordinates vertically.
 * UpdateIfMust moves them into screen space once, before the subclass draws them.
 * ClearGeneratedData empties the elements and re-arms the screen-space step, so the next draw
 * shifts freshly built points.
 */
using System;
using Sitana.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Welralin.CommonUi.Charts
{

    internal abstract class BigElementsView<ElementType>: SeriesView where ElementType : IBigGraphicsElement, new()
    {
        /// <summary>
        /// One element per bucket, with the same index as _serieOhlc, so element i draws bucket i.
        /// Elements are structs changed in place through the array index; copying one into a local
        /// before calling a method would lose the change.
        /// </summary>
        protected ElementType[] _elements;
        /// <summary>
        /// True once the points have been moved into screen space. That move changes the stored
        /// points, so running it a second time would shift them again.
        /// </summary>
        protected bool _updated;

        internal BigElementsView(ViewType viewType, int size, List<double> mainSeries, List<double> openSeries, List<double> minSeries, List<double> maxSeries, Colors colors)
            : base(viewType, size, mainSeries, openSeries, minSeries, maxSeries, colors)
        {
            // New array slots hold default structs whose point arrays are null, and the elements'
            // draw methods skip those.
            _elements = new ElementType[size];
        }

        internal override void ClearGeneratedData()
        {
            base.ClearGeneratedData();
            for (int i = 0; i < _elements.Length; i++)
            {
                // Nulls each element's point arrays, so an element without a fresh SetCoordinates
                // draws nothing.
                _elements[i].Clear();
            }
            // Lets the next UpdateIfMust shift the points again.
            _updated = false;
        }

        protected override bool PrepareToAggregation(int newSize, int firstIndex, int recordDisplayCount)
        {
            if (_elements.Length != newSize)
            {
                // A fresh array starts every element empty; when the size is unchanged the old
                // elements are kept.
                _elements = new ElementType[newSize];
            }
            return base.PrepareToAggregation(newSize, firstIndex, recordDisplayCount);
        }

        protected override void OnAggregateSeries()
        {
            // Adds each source record to its bucket, from FirstIndex up to but not including
            // BoundaryIndex.
            for (int i = _aggregationParams.FirstIndex; i < _aggregationParams.BoundaryIndex; i++)
            {
                int index = CalculateOhlcIndex(i);
                _serieOhlc[index].AggregateValue((float)_mainSeries[i], (float)_openSeries[i], (float)_minSeries[i], (float)_maxSeries[i], i);
            }

            // Half of the drawable width, truncated. For example, _elementWidth 20 gives a gap of
            // 2 on each side and a width of 16, so the half-width is 8.
            int elementSize = (int)(CalculateElementSize(_elementWidth) / 2);

            for (int i = 0; i < _serieOhlc.Length; i++)
            {
                Ohlc ohlc = _serieOhlc[i];
                if (ohlc.IsFilled)
                {
                    // Empty buckets are skipped, so their elements keep whatever points they last
                    // held.
                    _elements[i].SetCoordinates(ohlc, i, elementSize);
                }
            }
        }

        /// <summary>
        /// Must run before drawing and after NormalizeSerie, because normalizing works on
        /// chart-space Y values and this turns them into screen coordinates.
        /// </summary>
        protected void UpdateIfMust(Vector2 bottomLeft)
        {
            if (!_updated)
            {
                for (int i = 0; i < _elements.Length; i++)
                {
                    _elements[i].UpdateBeforePainting(bottomLeft);
                }
                _updated = true;
            }
        }

        internal override void NormalizeSerie(float minVal, float maxVal, float mul, float add)
        {
            if (_aggregationParams.DisplayCount == 0)
            {
                return;
            }

            // The base call rescales the Ohlc buckets with the caller's mul and add; the adjusted
            // values below go only to the elements.
            base.NormalizeSerie(minVal, maxVal, mul, add);

            float factor, @base;

            CalculateNormalizeIngredients(minVal, maxVal, ref mul, ref add, out factor, out @base);
            for (int i = 0; i < _elements.Length; i++)
            {
                // Each point's Y becomes (y - minVal) * @base + add, as computed in
                // GraphicsHelper.NormalizePoints.
                _elements[i].Normalize(minVal, @base, add);
            }
        }

        /// <summary>
        /// Takes a 10% gap off each side, with at least 1 per side. Width 20 gives gaps of 2 and
        /// returns 16; width 5 gives 0.5, raised to 1, and returns 3.
        /// </summary>
        internal static float CalculateElementSize(float elementWidth)
        {
            const float mergingSpaceFactor = 0.1f;

            float interval = elementWidth * mergingSpaceFactor;

            if (interval < 1.0f)
            {
                interval = 1.0f;
            }

            return elementWidth - 2.0f * interval;
        }
    }

}

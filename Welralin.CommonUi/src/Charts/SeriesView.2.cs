/*
 * Holds one chart series and turns it into per-pixel Ohlc data for drawing. AggregateSeries
 * records the visible window, trims leading NaN records and lets the subclass fill _serieOhlc, one
 * entry per pixel column. GetMinMaxFromSeries or PrepareLastValue find the value at the right edge
 * of the window. NormalizeSerie rescales both the pixel data and that value into pixel heights,
 * and GenerateLastValues formats the label and picks its frame colour. DrawLastValue and the
 * subclass OnDraw then render, PrepareAxisValueData walks the same pixel array to place time-axis
 * labels, and ClearGeneratedData resets pixel data and label between passes.
 */
using System;
using System.Collections.Generic;


using System.Text;

using Microsoft.Xna.Framework;

using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Graphics;

namespace Welralin.CommonUi.Charts
{
    /// <summary>
    /// Base interface chart stat view.
    /// </summary>
    public abstract class SeriesView
    {
        /// <summary>
        /// Because Colors is a struct, the frame colour computed into _colors lives only in that
        /// field's copy, and UpdateColors replaces it with whatever the new value carries.
        /// </summary>
        public struct Colors
        {
            public ColorWrapper MainColor;
            public ColorWrapper TextColor;
            public ColorWrapper TextBackgraundColor;
            public ColorWrapper FulfillmentColor;
            public ColorWrapper IncreaseTextColor;
            public ColorWrapper DecreaseTextColor;
            public ColorWrapper IncreaseColor;
            public ColorWrapper DecreaseColor;

            private ColorWrapper _textFrameColor;
            public ColorWrapper TextFrameColor
            {
                get { return _textFrameColor; }
            }

            /// <summary>
            /// Picks the frame colour from the sign of diff. Positive gives IncreaseTextColor and
            /// negative gives DecreaseTextColor. Zero, null or a missing increase or decrease
            /// colour leaves TextColor.
            /// </summary>
            public void ComputeTextFrameColor(Double? diff)
            {
                _textFrameColor = TextColor;
                if (diff.HasValue && IncreaseTextColor != null && DecreaseTextColor != null && diff.HasValue)
                {
                    if (diff.Value > 0)
                    {
                        _textFrameColor = IncreaseTextColor;
                    }
                    else if (diff.Value < 0)
                    {
                        _textFrameColor = DecreaseTextColor;
                    }
                }
            }
        }
        /// <summary>
        /// Candle is an alias with the same value as CandleStick.
        /// </summary>
        public enum ViewType
        {
            Linear = 0,
            Stick = 1,
            CandleStick = 2,
            Candle = CandleStick,
            Tree = 3,
            ColumnWithBase = 4
        }
        /// <summary>
        /// The visible window in record indices. BoundaryIndex is exclusive, so FirstIndex 10 with
        /// DisplayCount 5 covers records 10 to 14.
        /// </summary>
        protected struct AggregationParams
        {
            internal Int32 FirstIndex;
            internal Int32 DisplayCount;
            /// <summary>
            /// The record index that CalculateOhlcIndex subtracts before scaling; it is set by
            /// UpdateFirstIndexAndDisplayCount.
            /// </summary>
            internal Int32 Movement;
            internal Int32 BoundaryIndex
            {
                get
                {
                    return (FirstIndex + DisplayCount);
                }
            }
        }
        /// <summary>
        /// Subclasses place pixel column i at bottomLeft.X + i and a value v at bottomLeft.Y - v,
        /// with fills reaching down to bottom.
        /// </summary>
        internal struct DrawSeriesViewArguments
        {
            public AdvancedDrawBatch batch;
            public Vector2 bottomLeft;
            public Single bottom;
        }
        internal readonly ViewType Type;
        /// <summary>
        /// Formatting culture shared by all views: en-US with a space as the group separator, set
        /// once in the static constructor.
        /// </summary>
        private static System.Globalization.CultureInfo _numericCulture;
        protected List<double> _mainSeries;
        protected List<double> _openSeries;
        protected List<double> _minSeries;
        protected List<double> _maxSeries;
        /// <summary>
        /// One entry per pixel column, filled by OnAggregateSeries and rescaled in place by
        /// NormalizeSerie.
        /// </summary>
        protected Ohlc[] _serieOhlc;
        /// <summary>
        /// The main-series value at the right edge of the visible window and its change from the
        /// previous record; the diff only selects the label frame colour.
        /// </summary>
        private Double? _lastVisibleValue;
        private Double? _lastVisibleValueDiff;
        /// <summary>
        /// Pixel height of the last-value label. It stays null until NormalizeSerie runs with a
        /// last value present.
        /// </summary>
        protected Single? _lastValuePosition;
        protected Colors _colors;

        protected AggregationParams _aggregationParams;

        /// <summary>
        /// Pixels per visible record; below 1 when several records share one pixel.
        /// </summary>
        protected Single _elementWidth;
        protected Single _halfElementWidth;

        internal abstract void OnDraw(DrawSeriesViewArguments drawArgs);

        protected abstract void OnAggregateSeries();
        /// <summary>Returns count of values in seriesView.</summary>
        public int Size
        {
            get
            {
                if (_serieOhlc != null)
                {
                    return _serieOhlc.Length;
                }
                return 0;
            }
        }
        /// <summary>
        /// Has aggregation series of Open, Min, Max values. If there is no aggregation series, those values are same as main value series.
        /// </summary>
        internal Boolean HasAggregationSeries
        {
            // All three lists must be present; if any one is null, only the main series is used.
            get { return _openSeries != null && _minSeries != null && _maxSeries != null; }
        }

        static SeriesView()
        {
            _numericCulture = new System.Globalization.CultureInfo("en-US");
            _numericCulture.NumberFormat.NumberGroupSeparator = " ";
        }

        internal SeriesView(ViewType viewType, int size, List<double> mainSeries, Colors colors)
            : this(viewType, size, mainSeries, null, null, null, colors)
        {
        }

        protected StringBuilder _lastValueText = new StringBuilder();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewType"></param>
        /// <param name="size">Requested count of return series.</param>
        /// <param name="mainSeries">Series of double values.</param>
        /// <param name="openSeries">Series of double values. Are used with min and max series to calculate Ohlc.</param>
        /// <param name="minSeries">Series of double values. Are used with open and max series to calculate Ohlc.</param>
        /// <param name="maxSeries">Series of double values. Are used with open and min series to calculate Ohlc.</param>
        /// <param name="colors">Colors</param>
        internal SeriesView(ViewType viewType, int size, List<double> mainSeries, List<double> openSeries, List<double> minSeries, List<double> maxSeries, Colors colors)
        {
            Type = viewType;
            // The pixel array starts at the requested size, and PrepareToAggregation reallocates
            // it only when a different width arrives.
            _serieOhlc = new Ohlc[size];
            _mainSeries = mainSeries;
            _openSeries = openSeries;
            _minSeries = minSeries;
            _maxSeries = maxSeries;
            _colors = colors;
        }
        internal void AggregateSeries(int newSize, int firstIndex, int recordDisplayCount)
        {
            // Nothing is aggregated when the window holds no non-NaN data.
            if (!PrepareToAggregation(newSize, firstIndex, recordDisplayCount))
            {
                return;
            }

            OnAggregateSeries();
        }
        internal double Value(int index)
        {
            return _mainSeries[index];
        }

        internal Boolean GetMinMaxFromSeries(int firstIndex, int displayCount, out float min, out float max)
        {
            min = Single.MaxValue;
            max = Single.MinValue;

            // When false is returned, min stays Single.MaxValue and max stays Single.MinValue.
            if (firstIndex < 0 || displayCount <= 0)
            {
                return false;
            }

            if (!UpdateFirstIndexAndDisplayCount(ref firstIndex, ref displayCount))
            {
                return false;
            }

            if (firstIndex < 0 || displayCount <= 0)
            {
                return false;
            }

            // The main series length bounds the window both for the last value and for the plain
            // scan below.
            int boundaryIndex = Math.Min(_mainSeries.Count, firstIndex + displayCount);
            CalculateLastValueAndLastValueDiff(boundaryIndex);

            Double minValue = Double.MaxValue;
            Double maxValue = Double.MinValue;

            // With aggregation series, the range spans the min and max lists rather than the main
            // values, so the full low-to-high range fits the scale.
            if (HasAggregationSeries)
            {
                // Clamped to the min list's length; the max list is indexed in step with it.
                int boundryIndex = Math.Min(_minSeries.Count, firstIndex + displayCount);
                for (Int32 i = firstIndex; i < boundryIndex; ++i)
                {
                    minValue = Math.Min(minValue, _minSeries[i]);
                    maxValue = Math.Max(maxValue, _maxSeries[i]);
                }
            }
            else
            {
                for (Int32 i = firstIndex; i < boundaryIndex; ++i)
                {
                    Double v = _mainSeries[i];
                    minValue = Math.Min(minValue, v);
                    maxValue = Math.Max(maxValue, v);
                }
            }

            min = (Single)minValue;
            max = (Single)maxValue;

            return true;
        }
        internal void PrepareLastValue(Int32 firstIndex, Int32 displayCount)
        {
            if (!UpdateFirstIndexAndDisplayCount(ref firstIndex, ref displayCount))
            {
                return;
            }

            int boundaryIndex = firstIndex + displayCount;
            CalculateLastValueAndLastValueDiff(boundaryIndex);
        }
        /// <summary>
        /// UpdateFirstIndexAndDisplayCount find first non-NAN value, DisplayCount is changed to fit in range limited by fairest and last available values in _mainSeries
        /// </summary>
        /// <param name="firstIndex">First valid index. Changed to fit to non-NaN range.</param>
        /// <param name="displayCount">Length of display range. Changed to fit to non-NaN range.</param>
        /// <param name="movement">Count of pixels to shift curve. It is Caused by shortening piont from left.</param>
        /// <returns></returns>
        protected Boolean UpdateFirstIndexAndDisplayCount(ref Int32 firstIndex, ref Int32 displayCount, out Int32 movement)
        {
            // dataIndex is the first non-NaN record; NaN records after it are not skipped.
            Int32 dataIndex = _mainSeries.FindIndex((Double element) => !Double.IsNaN(element));
            movement = 0;
            // Fails when the series holds no number at all, or when the window ends at or before
            // dataIndex.
            if (dataIndex < 0 || firstIndex + displayCount <= dataIndex)
            {
                return false;
            }
            // Trimming example: firstIndex 10, displayCount 100 and dataIndex 15 give movement 5,
            // displayCount 95 and firstIndex 15.
            if (firstIndex < dataIndex)
            {
                movement = dataIndex - firstIndex;
                displayCount -= movement;
                firstIndex = dataIndex;
            }

            // movement becomes the new firstIndex minus the trim, which equals the firstIndex
            // passed in (15 - 5 = 10, or unchanged when nothing was trimmed).
            movement = firstIndex - movement;
            return true;
        }
        protected Boolean UpdateFirstIndexAndDisplayCount(ref Int32 firstIndex, ref Int32 displayCount)
        {
            Int32 movement;
            return UpdateFirstIndexAndDisplayCount(ref firstIndex, ref displayCount, out movement);
        }

        internal void GetMinMaxFromOhlc(out float min, out float max)
        {
            min = Single.MaxValue;
            max = Single.MinValue;
            // Scans only filled pixels; with none filled, the outs keep their sentinel extremes.
            for (Int32 i = 0; i < _serieOhlc.Length; ++i)
            {
                Ohlc ohlc = _serieOhlc[i];
                if (ohlc.IsFilled)
                {
                    Single valueMax = ohlc.High;
                    Single valueMin = ohlc.Low;
                    min = Math.Min(min, valueMin);
                    max = Math.Max(max, valueMax);
                }
            }
        }
        /// <summary>
        /// Fits the scale to the aggregated pixel data instead of the raw records.
        /// </summary>
        internal virtual void NormalizeSerie(float mul, float add)
        {
            if (_aggregationParams.DisplayCount == 0)
            {
                return;
            }
            float min, max;
            GetMinMaxFromOhlc(out min, out max);
            NormalizeSerie(min, max, mul, add);
        }

        /// <summary>
        /// Maps [minVal, maxVal] onto [add, add + mul]. For example, min 10, max 30, mul 200 and
        /// add 5 give factor 10, and a last value of 25 lands at (25 - 10) / 20 * 200 + 5 = 155.
        /// </summary>
        internal virtual void NormalizeSerie(float minVal, float maxVal, float mul, float add)
        {
            if (_aggregationParams.DisplayCount == 0)
            {
                return;
            }
            Single divide, factor;

            // mul and add may be rewritten for a flat range, so the last-value position below uses
            // the adjusted pair.
            CalculateNormalizeIngredients(minVal, maxVal, ref mul, ref add, out divide, out factor);

            for (int i = 0; i < _serieOhlc.Length; i++)
            {
                // Every entry receives the same parameters, whether filled or not.
                _serieOhlc[i].UpdateOhlc(minVal, factor, add);
            }

            if (_lastVisibleValue.HasValue)
            {
                _lastValuePosition = (Single)(_lastVisibleValue.Value - minVal) / divide * mul + add;
            }
            else
            {
                _lastValuePosition = null;
            }
        }
        protected static void CalculateNormalizeIngredients(Single minVal, Single maxVal, ref Single mul, ref Single add, out Single divide, out Single factor)
        {
            // A flat range would divide by zero, so every value is pinned to the middle of the
            // band instead. For example, mul 200 and add 5 become add 105, mul 0, divide 1 and
            // factor 0.
            divide = maxVal - minVal;
            if (divide == 0)
            {
                add = mul / 2 + add;
                mul = 0;
                divide = 1;
            }
            factor = mul / divide;
        }

        /// <summary>
        /// Run this between aggregation passes, because the aggregation loops only write pixels
        /// whose IsFilled is false.
        /// </summary>
        internal virtual void ClearGeneratedData()
        {
            for (Int32 i = 0; i < _serieOhlc.Length; ++i)
            {
                _serieOhlc[i].Clear();
            }
            _lastValuePosition = null;
            _lastValueText.Clear();
        }

        internal void DrawLastValue(DrawValueArguments drawArgs)
        {
            // Draws only after GenerateLastValues has produced text and NormalizeSerie has
            // produced a position.
            if (_lastValueText.Length > 0 && _lastValuePosition.HasValue)
            {
                drawArgs.UpdateTextAndColors(_lastValueText, _lastValuePosition.Value, _colors.TextColor, _colors.TextBackgraundColor, _colors.TextFrameColor);
                ChartViewBase.DrawLastValue(drawArgs);
            }
        }

        /// <summary>
        /// Returns the width that NumberFormatter reports for the label, or 0 when there is no last
        /// value; the frame colour is recomputed from the latest diff on each call.
        /// </summary>
        internal int GenerateLastValues(int maxWidth, string precisionFormat, UiFont axisFont)
        {
            _lastValueText.Clear();
            int maxTextWidth = 0;
            if (_lastVisibleValue.HasValue)
            {
                maxTextWidth = NumberFormatter.FormatNumber(_lastValueText, precisionFormat, "{0:0.00}", maxWidth, axisFont, _lastVisibleValue.Value);
                _colors.ComputeTextFrameColor(_lastVisibleValueDiff);
            }
            return maxTextWidth;

        }

        internal void UpdateColors(Colors colors)
        {
            // Replaces the whole struct, frame colour included, until GenerateLastValues runs
            // again.
            _colors = colors;
        }

        #region protected method
        /// <summary>
        /// The element width uses the requested count before NaN trimming. With 300 pixels for 100
        /// records, each record gets 3 pixels even if the first 10 are NaN. Those 10 records keep
        /// their empty columns, so the first number lands at pixel 31.
        /// </summary>
        protected virtual bool PrepareToAggregation(Int32 newSize, Int32 firstIndex, Int32 recordDisplayCount)
        {
            _aggregationParams.FirstIndex = firstIndex;
            _aggregationParams.DisplayCount = recordDisplayCount;

            _aggregationParams.Movement = 0;

            if (_serieOhlc.Length != newSize)
            {
                _serieOhlc = new Ohlc[newSize];
            }

            if (_aggregationParams.DisplayCount > 0)
            {
                _elementWidth = (Single)_serieOhlc.Length / _aggregationParams.DisplayCount;
                _halfElementWidth = _elementWidth / 2.0f;
            }
            else
            {
                _elementWidth = _halfElementWidth = 0.0f;
            }

            return UpdateFirstIndexAndDisplayCount(ref _aggregationParams.FirstIndex, ref _aggregationParams.DisplayCount, out _aggregationParams.Movement);
        }

        /// <summary>
        /// Returns the centre of the record's slot, truncated. With width 3 and Movement 0, records
        /// 0, 1 and 2 go to pixels 1, 4 and 7; with width 0.25, records 0 to 3 all go to pixel 0.
        /// </summary>
        protected Int32 CalculateOhlcIndex(Int32 valueIndex)
        {
            return (Int32)((valueIndex - _aggregationParams.Movement) * _elementWidth + _halfElementWidth);
        }
        /// <summary>
        /// Records per pixel, truncated: width 0.25 gives 4, 0.3 gives 3, any width of 1 or more
        /// gives 0, and a zero width gives Int32.MaxValue.
        /// </summary>
        protected Int32 GetAverageRecordCountInPixel()
        {
            if (_elementWidth > 0)
            {
                return (Int32)(1.0f / _elementWidth);
            }
            else
            {
                return Int32.MaxValue;
            }
        }

        /// <summary>
        /// Advances index to the next slot, reusing the TimeAxisData already there or appending a
        /// new one, and sets its position, change type and date.
        /// </summary>
        private TimeAxisData AddAxisValue(List<TimeAxisData> timeLines, ref int index, int position, TimeAxisData.DateChangeType changeType, DateTime dateTime)
        {
            ++index;
            TimeAxisData timeTextLine = null;
            if (index < timeLines.Count)
            {
                timeTextLine = timeLines[index];
            }
            else
            {
                timeTextLine = new TimeAxisData();
                timeLines.Add(timeTextLine);
            }
            timeTextLine.Text.Append(" ");
            timeTextLine.GridLinePosition = position;
            timeTextLine.StartTextPosition = position;
            timeTextLine.ChangeType = changeType;
            timeTextLine.DateTime = dateTime;

            return timeTextLine;
        }

        /// <summary>
        /// Reports the coarsest calendar field that differs, checking year, month, day and then
        /// hour. A null previous label, or equal hours, gives None.
        /// </summary>
        private TimeAxisData.DateChangeType CalculateChange(TimeAxisData previousAxisData, DateTime currentDateTime)
        {
            if (previousAxisData != null)
            {
                var previousTime = previousAxisData.DateTime.Value;
                if (previousTime.Year != currentDateTime.Year)
                {
                    return TimeAxisData.DateChangeType.Year;

                }
                if (previousTime.Month != currentDateTime.Month)
                {
                    return TimeAxisData.DateChangeType.Month;

                }
                if (previousTime.Day != currentDateTime.Day)
                {
                    return TimeAxisData.DateChangeType.Day;
                }
                if (previousTime.Hour != currentDateTime.Hour)
                {
                    return TimeAxisData.DateChangeType.Hour;
                }
            }
            return TimeAxisData.DateChangeType.None;
        }

        /// <summary>
        /// Places time-axis labels over the filled pixel columns and returns false only for an
        /// empty pixel array. Each label added advances lastValidAxisDataIndex, and existing
        /// timeLines entries past it are reused.
        /// </summary>
        internal bool PrepareAxisValueData(ChartModel model, List<TimeAxisData> timeLines, ref int lastValidAxisDataIndex)
        {
            if (_serieOhlc.Length == 0)
            {
                return false;
            }

            // Minimum pixel gap between labels: 50, or Length / 18 with integer division on wide
            // charts (1800 pixels gives 100).
            float labelWidth = Math.Max(50.0f, (float)(_serieOhlc.Length / 18));

            // Both are -1 when nothing is filled; no label is added, and the loop below runs no
            // iterations.
            int firstIndex = Array.FindIndex(_serieOhlc, (Ohlc ohlc) => { return ohlc.IsFilled; });
            int lastIndex = Array.FindLastIndex(_serieOhlc, (Ohlc ohlc) => { return ohlc.IsFilled; });

            float currentPosition = 0.0f;
            // Each filled pixel advances the gap by at least one pixel, or by the record width
            // when records are wider than a pixel.
            float elementWidth = Math.Max(_elementWidth, 1.0f);

            timeLines.ForEach((TimeAxisData item) => { item.Clear(); });

            TimeAxisData previousAxisData = null;

            if (firstIndex >= 0 && model.RecordCount > 0)
            {
                Ohlc firstOhlc = _serieOhlc[firstIndex];
                Int32 firstRecordIndex = firstOhlc.FirstRecordIndex == 0 ? firstOhlc.FirstRecordIndex : firstOhlc.LastRecordIndex;
                DateTime date = model.Time(firstRecordIndex);
                // The first filled pixel always gets a label, typed Year.
                previousAxisData = AddAxisValue(timeLines, ref lastValidAxisDataIndex, firstIndex, TimeAxisData.DateChangeType.Year, date);
            }

            for (int currentDataIndex = firstIndex + 1; currentDataIndex <= lastIndex; currentDataIndex++)
            {
                var ohlc = _serieOhlc[currentDataIndex];
                if (ohlc.IsFilled)
                {
                    DateTime currentdate = model.Time(ohlc.LastRecordIndex);
                    currentPosition += elementWidth;

                    // Once there is enough space since the last label, a new label starts, typed
                    // by what changed since that label.
                    if (currentPosition >= labelWidth)
                    {
                        previousAxisData = AddAxisValue(timeLines, ref lastValidAxisDataIndex, currentDataIndex, CalculateChange(previousAxisData, currentdate), currentdate);
                        currentPosition = 0;
                    }
                    else if (previousAxisData != null)
                    {
                        var changeType = CalculateChange(previousAxisData, currentdate);
                        // A coarser change than the last label's, judged by the numeric order of
                        // DateChangeType, overrides spacing. Past half the gap a new label is
                        // added; otherwise the previous label moves here and takes the new type.
                        if ((int)changeType > (int)previousAxisData.ChangeType)
                        {
                            if (currentPosition >= labelWidth / 2.0f)
                            {
                                previousAxisData = AddAxisValue(timeLines, ref lastValidAxisDataIndex, currentDataIndex, CalculateChange(previousAxisData, currentdate), currentdate);
                            }
                            else
                            {
                                previousAxisData.GridLinePosition = currentDataIndex;
                                previousAxisData.StartTextPosition = currentDataIndex;
                                previousAxisData.ChangeType = changeType;
                                previousAxisData.DateTime = currentdate;
                            }
                            currentPosition = 0;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clamps to the series length. A window boundary of 50 on a 40-record series uses record
        /// 39 as the last value and record 39 minus record 38 as the diff. One record gives no
        /// diff, and none gives neither value.
        /// </summary>
        private void CalculateLastValueAndLastValueDiff(int VisibleValuesCount)
        {
            _lastVisibleValue = null;
            _lastVisibleValueDiff = null;
            int count = System.Math.Min(_mainSeries.Count, VisibleValuesCount);
            if (count > 0)
            {
                _lastVisibleValue = _mainSeries[count - 1];
            }
            if (count > 1)
            {
                _lastVisibleValueDiff = _mainSeries[count - 1] - _mainSeries[count - 2];
            }
        }
        #endregion
    }
}

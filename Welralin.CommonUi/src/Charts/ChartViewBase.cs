/*
 * Lays out and draws one chart panel: a bordered plot area with an optional header band,
 * horizontal value grid lines with labels on the right, vertical time grid lines with labels
 * below, and views for pointer output series. Derived classes supply the regeneration steps and
 * the header, series and background drawing, while the shared state lives in this class. The axis
 * generators refill the reusable _valueLines and _timeLines entries, and the draw methods later
 * read them in order, stopping at the first entry with empty text. Init must run before drawing,
 * since it sets the fonts, colours and area size that CanDraw checks. Zoom indices come from the
 * optional ChartZoomManipulator, with fixed fallbacks when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using ElteVex.Pointers;

using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;

using Welralin.CommonUi.Logic;

using System.Globalization;
using Welralin.CommonUi.Applications.DataIntelligenceChart;


using Point = Microsoft.Xna.Framework.Point;

namespace Welralin.CommonUi.Charts
{
    internal abstract class ChartViewBase
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance: en-US number rules
        /// with a space as the group separator.
        /// </summary>
        protected static readonly CultureInfo NumericCulture;
        /// <summary>
        /// Read once from the AppBehavior service when the type is first used; a later change to
        /// that service's CurrentCulture does not reach this field.
        /// </summary>
        protected static readonly CultureInfo DateTimeCulture;
                           
        /// <summary>
        /// Indices into the _colors array passed to Init; every colour lookup in this class casts
        /// one of these values, so the array needs an entry for each one used, and Count equals the
        /// number of named colours.
        /// </summary>
        public enum DefinedColors
        {
            ValueLabelTextColorNormal,
            ValueLabelTextColorIncrease,
            ValueLabelTextColorDecrease,
            ValueLabelBackgroundColorNormal,
            ValueLabelBackgroundColorIncrease,
            ValueLabelBackgroundColorDecrease,
            AxisTextColor,
            GridColor,
            BorderColor,
            ValueLineColor,
            VolumeLineColor,
            VolumeLabelBackgroundColor,
            LopLineColor,
            LopLabelBackgroundColor,
            LopLabelTextColor,
            ValueBackgroundColorTop,
            ValueBackgroundColorBottom,
            ReferenceLineColorBelow,
            ReferenceLabelBackgroundColorBelow,
            ReferenceLabelTextColorBelow,
            ReferenceLineColorAbove,
            ReferenceLabelBackgroundColorAbove,
            ReferenceLabelTextColorAbove,
            PointerTextIncreaseColor,
            PointerTextDecreaseColor,
            ValueColumnColor,
            Count
        }

        static ChartViewBase()
        {
            NumericCulture = new CultureInfo( "en-US" );
            // With this separator the "n" format writes 1234567 as "1 234 567".
            NumericCulture.NumberFormat.NumberGroupSeparator = " ";

            DateTimeCulture = Services.Get<Logic.AppBehavior>().CurrentCulture;
        }

        /// <summary>
        /// Flag set read and written only through the two Option overloads.
        /// </summary>
        ChartOptions                            _options = ChartOptions.Default;
        /// <summary>
        /// Height of the header band in pixels, set by UpdateAreaWithoutHeader and reset to 0 when
        /// the header does not fit.
        /// </summary>
        protected int                           _headerHight;
        /// <summary>
        /// Null until the first Draw; IsPointInRectangle returns false while it is null.
        /// </summary>
        protected Vector2?                      _bottomLeft;
        /// <summary>
        /// Full panel size including the header band; _areaWithoutHeaderSize is the same size minus
        /// _headerHight.
        /// </summary>
        protected Vector2                       _areaWithHeaderSize = Vector2.Zero;
        protected Vector2                       _areaWithoutHeaderSize = Vector2.Zero;
        protected float                         _headerMargin = 5.0f;
        protected ChartModel                    _model;
        protected UiFont                        _axisFont;
        /// <summary>
        /// Lower and upper bounds for the value axis width, measured in Init as the widths of three
        /// and seven digits in the axis font; GenerateYAxisTexts clamps the label width between
        /// them.
        /// </summary>
        protected int                           _minValueAxisWidth;
        protected int                           _maxValueAxisWidth;
        /// <summary>
        /// Grows only through Math.Max in GenerateYAxisTexts and GenerateLastValuesForPointers;
        /// nothing in this class lowers it.
        /// </summary>
        protected int                           _theLongestAxisValueLabelWidth;
        /// <summary>
        /// Height reserved below the plot for time labels; the border and grid end at bottomLeft.Y
        /// minus this value.
        /// </summary>
        protected float                         _timeAxisHeight;
        protected int                           _lastValueMargin = 4;
        protected ChartZoomManipulator          _zoomManipulator;
        protected UiFont                        _headerFont;
        protected float                         _minValue;
        protected float                         _maxValue;
        /// <summary>
        /// When set, GenerateYAxisTexts writes real numbers into the value labels and may re-split
        /// the grid into at least three steps; when clear, each label is a single space.
        /// </summary>
        internal  bool                          IsEnlarged;
        protected ColorWrapper[]                _colors;
        protected int                           _axisMargin;
        /// <summary>
        /// Width used for the border and grid lines; the value labels are placed at
        /// _areaWithoutHeaderSize.X instead.
        /// </summary>
        protected int                           _width;

        protected float                         _timeAxisMargin;
        protected float                         _timeTextOffset;
        protected float                         _lastTimeTextOffset;

        /// <summary>
        /// Reused between regenerations so their text buffers are cleared rather than reallocated.
        /// </summary>
        protected List<TimeAxisData>            _timeLines = new List<TimeAxisData>();
        protected List<AxisData>                _valueLines = new List<AxisData>();
        /// <summary>
        /// _minPrec drives the decimal count chosen in GenerateYAxisTexts; both values feed
        /// _precisionFormat through SetPrecision.
        /// </summary>
        protected int                           _minPrec;
        protected int                           _maxPrec;
        
        /// <summary>
        /// Format handed to each pointer view in GenerateLastValuesForPointers.
        /// </summary>
        protected string                        _precisionFormat = "{0}";

        /// <summary>
        /// Derived classes implement regeneration as a begin step that fills RegenerateChartArgs, a
        /// label step bounded by a maximum width, and an end step that takes the args.
        /// </summary>
        internal abstract bool RegenerateChartBegin(out RegenerateChartArgs args);

        internal abstract int FinishGeneratelabels(int maxWidth);

        internal abstract void RegenerateChartEnd(RegenerateChartArgs args);

        /// <summary>
        /// Carries the axis width, chart width and time lines between the regeneration steps.
        /// </summary>
        public class RegenerateChartArgs
        {
            public int         axisWidth;
            public int         width;
            public List<TimeAxisData> TimeLines;
        }

        /// <summary>
        /// The model may be null; then the option sync below is skipped and _options stays at
        /// ChartOptions.Default.
        /// </summary>
        public ChartViewBase(ChartModel chartModel, ChartZoomManipulator zoomManipulator)
        {
            _model = chartModel;
            _zoomManipulator = zoomManipulator;

            if (_model != null )
            {
                // Option with a value also calls back into the model, so the model is told the
                // volume and LOP flags it just supplied.
                Option(ChartOptions.Volume, _model.VolumeShown);
                Option(ChartOptions.Lop, _model.LOPShown);
            }
        }

        /// <summary>
        /// Overrides the time axis margin that Init copied from axisMargin.
        /// </summary>
        internal void UpdateOffsetsAndMargin(float timeAxisMargin, float timeTextOffset, float lastTimeTextOffset)
        {
            _timeTextOffset = timeTextOffset;
            _lastTimeTextOffset = lastTimeTextOffset;
            _timeAxisMargin = timeAxisMargin;
        }

        /// <summary>
        /// False until Init has given a positive area and a non-null axis font.
        /// </summary>
        internal bool CanDraw => _areaWithHeaderSize.X > 0 && _areaWithHeaderSize.Y > 0 && _axisFont != null;

        internal Vector2 AreaSize => _areaWithHeaderSize;

        /// <summary>
        /// OnAreaSizeChanged runs inside SetAreaSize before the axis font, margins and colours
        /// below are assigned, so at that point they still hold their earlier values, which are
        /// null or zero on the first Init.
        /// </summary>
        public void Init(
           Vector2 areaSize, UiFont axisFont, UiFont headerFont,
           int axisMargin, int lastValueMargin, ColorWrapper[] colors)
        {
            // Set before SetAreaSize because UpdateAreaWithoutHeader measures the header with this
            // font.
            _headerFont = headerFont;
            // force makes the header height and OnAreaSizeChanged run even when the size equals
            // the current one.
            SetAreaSize(areaSize, true);
            _axisFont = axisFont;
            _axisMargin = axisMargin;
            _timeAxisMargin = axisMargin;
            _lastValueMargin = lastValueMargin;
            _colors = colors;

            if(_axisFont != null)
            {
                // With a null axis font both widths keep their earlier values, which are 0 before
                // the first successful Init.
                _minValueAxisWidth = (int)System.Math.Round( _axisFont.MeasureString( "123" ).X, 0 );
                _maxValueAxisWidth = (int)System.Math.Round( _axisFont.MeasureString( "1234567" ).X, 0 );
            }
        }

        public void SetPrecision(int minPrec, int maxPrec)
        {
            _minPrec = minPrec;
            _maxPrec = maxPrec;
            _precisionFormat = NumberFormatter.GetPrecisionNumberFormat( _minPrec, _maxPrec );
        }

        protected abstract void DrawHeader(AdvancedDrawBatch batch, Vector2 bottomLeft);

        protected abstract void PrepareVertices();
        protected abstract void AggregateSeries(int width);
        protected abstract void GenerateHeader();
        protected abstract void DrawBackground(AdvancedDrawBatch batch, Vector2 bottomLeft, Pair<int, int> forbiddenRange);
        protected abstract void DrawSeries(AdvancedDrawBatch batch, Vector2 bottomLeft);
        protected abstract void OnAreaSizeChanged();

        /// <summary>
        /// Grows the list to at least desiredNumber entries but never shrinks it, then clears every
        /// entry; for example 10 entries with desiredNumber 6 stay 10, all empty, so the draw loops
        /// stop at the first entry left unfilled.
        /// </summary>
        protected void InitStringBuilders<T>(List<T> list, int desiredNumber) where T : AxisData, new()
        {
            if(list.Count < desiredNumber)
            {
                for(int i=list.Count; i<desiredNumber;i++)
                {
                    list.Add(new T());
                }
            }
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Text.Clear();
            }
        }

        public bool Option(ChartOptions option)
        {
            return _options.HasFlag(option);
        }

        /// <summary>
        /// Sets or clears the flag, then notifies the model even when the flag did not change.
        /// </summary>
        public void Option(ChartOptions option, bool value)
        {
            if (value)
            {
                _options |= option;
            }
            else
            {
                _options &= ~option;
            }

            _model?.OnChartViewOption(option, value);
        }

        /// <summary>
        /// Appends views to pointersViews without clearing it; nothing is added when drawing is off
        /// or the model has no pointer of this type.
        /// </summary>
        protected void CreatePointerSeriesViews(List<SeriesView> pointersViews, bool canDraw, Vector2 areaSize, PointerType pointerType, ColorWrapper defaultColor)
        {
            PointerBase pointer       = _model.FindPointer(pointerType);
            if ( canDraw && pointer != null)
            {
                var chartWidth = (int)areaSize.X;
                // The settings may be null, in which case CreatePointerColors falls back to
                // defaultColor.
                var pointerSettings = PointersColors.Instance.GetColorsForPointer(pointerType);

                switch(pointerType.Value)
                {
                    // All series but the last become line views; the last becomes a column view
                    // only when there are more than two. With 3 series, 0 and 1 are lines and 2 is
                    // a column; with 2 series only series 0 is added; with 1 or 0 nothing is
                    // added.
                    case DataIntelligenceChartContext.MorasPointType:
                        int count = pointer.OutputSeriesCount;
                        int i = 0;
                        for(i = 0; i < (count - 1); i++)
                        {
                            pointersViews.Add(new LinearView(chartWidth, pointer.OutputSeries(i), CreatePointerColors(pointerSettings, i, defaultColor)));
                        }
                        
                        // After the loop i equals count - 1, so the column view takes the last
                        // series, and its colours read SeriesColors at i and i + 1.
                        if( count > (2))
                        {
                            pointersViews.Add(new ColumnView(chartWidth, pointer.OutputSeries(i),CreatePointerMACDHistogram(pointerSettings, i, defaultColor)));
                        }
                        break;
                        
                    default:
                        // Every other pointer type gets one line view per output series, each
                        // coloured by its own index.
                        for (int j = 0; j < pointer.OutputSeriesCount; j++)
                        {
                            pointersViews.Add(new LinearView(chartWidth, pointer.OutputSeries(j), CreatePointerColors(pointerSettings, j, defaultColor)));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Recolours each view from the colour entry matching its position in the list, always
        /// through CreatePointerColors.
        /// </summary>
        protected void UpdateViewsColors(List<SeriesView> pointersViews, ParticularPointerColors pointerSettings, ColorWrapper defaultColor)
        {
            for (uint i = 0; i < pointersViews.Count; i++)
            {
                pointersViews[(int)i].UpdateColors(CreatePointerColors(pointerSettings, (int)i, defaultColor));
            }
        }

        /// <summary>
        /// With settings, the line and its text take SeriesColors[pointerIndex]; without settings
        /// both take defaultColor. The label background and the rise and fall text colours always
        /// come from _colors.
        /// </summary>
        private SeriesView.Colors CreatePointerColors(ParticularPointerColors pointerSettings, int pointerIndex, ColorWrapper defaultColor)
        {
            if (pointerSettings != null)
            {
                return new SeriesView.Colors()
                {
                    MainColor = pointerSettings.SeriesColors[pointerIndex],
                    TextColor = pointerSettings.SeriesColors[pointerIndex],
                    TextBackgraundColor = _colors[(int)DefinedColors.ValueLabelBackgroundColorNormal],
                    IncreaseTextColor = _colors[(int)DefinedColors.PointerTextIncreaseColor],
                    DecreaseTextColor = _colors[(int)DefinedColors.PointerTextDecreaseColor]
                };
            }
           
                return new SeriesView.Colors()
                {
                    MainColor = defaultColor,
                    TextColor = defaultColor,
                    TextBackgraundColor = _colors[(int)DefinedColors.ValueLabelBackgroundColorNormal],
                    IncreaseTextColor = _colors[(int)DefinedColors.PointerTextIncreaseColor],
                    DecreaseTextColor = _colors[(int)DefinedColors.PointerTextDecreaseColor]
                };
        }

        /// <summary>
        /// Rising columns take SeriesColors[pointerIndex] and falling columns
        /// SeriesColors[pointerIndex + 1]; without settings both use defaultColor.
        /// </summary>
        private SeriesView.Colors CreatePointerMACDHistogram(ParticularPointerColors pointerSettings, int pointerIndex, ColorWrapper defaultColor)
        {
            if (pointerSettings != null)
            {
                return new SeriesView.Colors()
                {
                    IncreaseColor = pointerSettings.SeriesColors[pointerIndex],
                    DecreaseColor = pointerSettings.SeriesColors[pointerIndex + 1],
                    TextColor = pointerSettings.SeriesColors[pointerIndex],
                    TextBackgraundColor = _colors[(int)DefinedColors.ValueLabelBackgroundColorNormal],
                    IncreaseTextColor = _colors[(int)DefinedColors.PointerTextIncreaseColor],
                    DecreaseTextColor = _colors[(int)DefinedColors.PointerTextDecreaseColor]
                };
            }

            return new SeriesView.Colors()
            {
                IncreaseColor = defaultColor,
                DecreaseColor = defaultColor,
                TextColor = defaultColor,
                TextBackgraundColor = _colors[(int)DefinedColors.ValueLabelBackgroundColorNormal],
                IncreaseTextColor = _colors[(int)DefinedColors.PointerTextIncreaseColor],
                DecreaseTextColor = _colors[(int)DefinedColors.PointerTextDecreaseColor]
            };
        
            }

        /// <summary>
        /// Hit test against the whole panel including the header, using the position from the last
        /// Draw; the position is converted to integer pixels first.
        /// </summary>
        public bool IsPointInRectangle(Vector2 position)
        {
            if (_bottomLeft.HasValue)
            {
                var point = position.ToPoint();

	            // Spans upward from the bottom-left corner; with bottomLeft (10, 300) and size
	            // (200, 150) the rectangle is x 10, y 150, 200 by 150, and Contains accepts the
	            // left and top edges but not x 210 or y 300.
	            Rectangle chartArea = new Rectangle(
		            (int)(_bottomLeft.Value.X),
		            (int)(_bottomLeft.Value.Y - _areaWithHeaderSize.Y),
		            (int)(_areaWithHeaderSize.X),
		            (int)(_areaWithHeaderSize.Y));
	
	            return chartArea.Contains(point);
            }

            return false;
        }

        /// <summary>
        /// Without a header font or with DrawHeaders off, the plot keeps the full height and
        /// _headerHight is left unchanged.
        /// </summary>
        private void UpdateAreaWithoutHeader()
        {
            _areaWithoutHeaderSize = _areaWithHeaderSize;
            if (_headerFont != null && Option(ChartOptions.DrawHeaders))
            {
                Vector2 storedHeader = _headerFont.MeasureString("X");
                // Header height is one line of text plus the margin above and below; a 16 pixel
                // line with margin 5 gives 26, so a 150 pixel area leaves 124 for the plot.
                _headerHight = (int)storedHeader.Y + 2 * (int)_headerMargin;
                _areaWithoutHeaderSize.Y -= _headerHight;
                // When the header is taller than the panel, the plot height becomes 0 and the
                // header height is reset to 0.
                if (_areaWithoutHeaderSize.Y < 0)
                {
                    _areaWithoutHeaderSize.Y = 0;
                    _headerHight = 0;
                }
            }
        }

        /// <summary>
        /// Uses the first configured series colour only when the settings and their colour list
        /// exist and are non-empty.
        /// </summary>
        protected ColorWrapper PrepareFirstPointerSeriesColor(ParticularPointerColors pointerColors, ColorWrapper defaultColor)
        {
	        if(pointerColors != null && pointerColors.SeriesColors != null && pointerColors.SeriesColors.Count > 0)
	        {
		        return pointerColors.SeriesColors[0];
	        }
            return defaultColor;
        }

        /// <summary>
        /// Merges the visible range of every view that reports one; returns false, with min and max
        /// left at the sentinels, when none does, and throws InvalidOperationException when a
        /// reported bound is NaN.
        /// </summary>
        protected static bool CalculateMinMaxForPointer(List<SeriesView> pointerViews, int firstIndex, int displayCount, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int j = 0; j < pointerViews.Count; j++)
            {
                float pointerMin;
                float pointerMax;
                if (pointerViews[j].GetMinMaxFromSeries(firstIndex, displayCount, out pointerMin, out pointerMax))
                {
                    if (float.IsNaN(pointerMax) || float.IsNaN(pointerMin))
                    {
                        throw new InvalidOperationException("Nie można wyznaczyć min/max - błąd we wskaźniku");
                    }

                    min = System.Math.Min(min, pointerMin);
                    max = System.Math.Max(max, pointerMax);
                }
            }
            if (min == float.MaxValue || max == float.MinValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recomputes the header split and notifies the derived class only when the size changes or
        /// force is set.
        /// </summary>
        internal void SetAreaSize(Vector2 size, bool force = false)
        {
            if (_areaWithHeaderSize != size || force)
            {
                _areaWithHeaderSize = size;
                UpdateAreaWithoutHeader();
                OnAreaSizeChanged();
            }
        }

        internal int AxisMargin => _axisMargin;

        internal int LabelMargin => _lastValueMargin;

        internal ColorWrapper[] Colors => _colors;

        internal int Width { get => _width; set => _width = value; }

        internal float TimeTextOffset => _timeTextOffset;

        internal float LastTimeTextOffset => _lastTimeTextOffset;

        internal float TimeAxisMargin => _timeAxisMargin;

        internal UiFont AxisFont => _axisFont;

        internal UiFont HeaderFont => _headerFont;

        /// <summary>
        /// Border and grid are drawn first and the series over them; DrawBackground runs last, so
        /// it paints over the series, and only it receives forbiddenRange.
        /// </summary>
        internal void Draw(AdvancedDrawBatch batch, Vector2 bottomLeft, Pair<int, int> forbiddenRange)
        {
            // Stored for IsPointInRectangle.
            _bottomLeft = bottomLeft;
            DrawTimeLinesAndValueLines(batch, bottomLeft);
            DrawSeries(batch, bottomLeft);
            DrawBackground(batch, bottomLeft, forbiddenRange);
        }

        private void DrawTimeLinesAndValueLines(AdvancedDrawBatch batch, Vector2 bottomLeft)
        {
            Color gridColor = this._colors[(int)ChartViewBase.DefinedColors.GridColor].Value;
            Color borderColor = this._colors[(int)ChartViewBase.DefinedColors.BorderColor].Value;

            DrawAreaRectangle(batch, bottomLeft, borderColor);
            DrawValuesLines(batch, bottomLeft, gridColor);
            DrawTimesLines(batch, bottomLeft, gridColor);
        }

        /// <summary>
        /// Draws one horizontal line per filled value entry at bottomLeft.Y minus its
        /// GridLinePosition, from the left edge across _width pixels.
        /// </summary>
        private void DrawValuesLines(AdvancedDrawBatch batch, Vector2 bottomLeft, Color gridColor)
        {
            batch.BeginPrimitive(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList, null);

            float y0 = bottomLeft.Y - _timeAxisHeight;
            // p1.Y works out to bottomLeft.Y - _areaWithoutHeaderSize.Y, the top of the plot below
            // the header.
            var p1 = new Vector2(bottomLeft.X + _width, y0 - (_areaWithoutHeaderSize.Y - _timeAxisHeight));

            for(int i = 0; i < _valueLines.Count; i++)
            {
                var valueLine = _valueLines[i];
                if(valueLine.Text.Length == 0)
                {
                    break;
                }
                // Skips a line within one pixel of the plot top, where the border or header line
                // is already drawn.
                if(Math.Abs(bottomLeft.Y - valueLine.GridLinePosition - p1.Y) > 1)
                {
                    batch.PushVertex(new Vector2(bottomLeft.X, bottomLeft.Y - valueLine.GridLinePosition), gridColor);
                    batch.PushVertex(new Vector2(p1.X, bottomLeft.Y - valueLine.GridLinePosition), gridColor);
                }
            }
        }
        /// <summary>
        /// Draws one vertical line per filled time entry, from the plot top down to the top of the
        /// time axis band.
        /// </summary>
        private void DrawTimesLines(AdvancedDrawBatch batch, Vector2 bottomLeft, Color gridColor)
        {
            batch.BeginPrimitive(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList, null);

            float y0 = bottomLeft.Y - _timeAxisHeight;
            var p1 = new Vector2(bottomLeft.X + _width, y0 - (_areaWithoutHeaderSize.Y - _timeAxisHeight));
            // From here bottomLeft refers to the top of the time axis band rather than the panel
            // corner.
            bottomLeft = new Vector2(bottomLeft.X, y0);
            
            for(int i = 0; i < _timeLines.Count; i++)
            {
                var timeLine = _timeLines[i];
                if(timeLine.Text.Length == 0)
                {
                    break;
                }
                // Positions at or left of the left edge and those within one pixel of the right
                // edge are skipped, since the border covers them.
                if(timeLine.GridLinePosition > 0 && Math.Abs(bottomLeft.X + timeLine.GridLinePosition - p1.X) > 1)
                {
                    batch.PushVertex(new Vector2(bottomLeft.X + timeLine.GridLinePosition, p1.Y), gridColor);
                    batch.PushVertex(new Vector2(bottomLeft.X + timeLine.GridLinePosition, bottomLeft.Y), gridColor);
                }
            }
        }

        /// <summary>
        /// Border spans from the panel top down to the time axis band. With bottomLeft.Y 300, time
        /// axis 20, full height 150 and plot height 124, it runs from y 150 to 280, and the header
        /// line sits at y 176.
        /// </summary>
        private void DrawAreaRectangle(AdvancedDrawBatch batch, Vector2 bottomLeft, Color gridColor)
        {
            int bottom = (int)(bottomLeft.Y - _timeAxisHeight);
            int top = bottom - (int)(_areaWithHeaderSize.Y - _timeAxisHeight);
            int x0 = (int)bottomLeft.X;
            int x1 = (int)(bottomLeft.X + _width);
            int headerY = bottom - (int)(_areaWithoutHeaderSize.Y - _timeAxisHeight);

            Rectangle r = new Rectangle(x0, top, x1 - x0, bottom - top);

            batch.DrawRectangleBorder(r, gridColor);
            if(Option(ChartOptions.DrawHeaders))
            {
                // The header line starts one pixel inside the left edge.
                batch.DrawLine(new Point(x0 + 1, headerY), new Point(x1, headerY), gridColor);
            }
        }

        /// <summary>
        /// Writes each value label just right of the plot; forbiddenRange is a pair of screen Y
        /// bounds, inclusive at both ends, and labels whose top falls inside it are skipped.
        /// </summary>
        protected void DrawValueAxis(
           AdvancedDrawBatch batch,
           Vector2 bottomLeft,
           Pair<int, int> forbiddenRange)
        {
            Color axisColor = this._colors[(int)DefinedColors.AxisTextColor].Value;
            int yHeight = (int)_axisFont.MeasureString("0").Y;
            
            for (int i = 0; i < _valueLines.Count; i++)
            {
                AxisData line = _valueLines[i];
                if (line.Text.Length == 0)
                {
                    break;
                }

                var position = bottomLeft + new Vector2(_areaWithoutHeaderSize.X, -line.StartTextPosition);
                if (position.Y <= forbiddenRange.Second && position.Y >= forbiddenRange.First)
                {
                    continue;
                }

                // Zero width with left alignment makes the text start at the plot's right edge,
                // and its top sits StartTextPosition above bottomLeft.Y.
                Rectangle n = new Rectangle((int)position.X, (int)position.Y, 0, yHeight);
                batch.DrawText(_axisFont.Font, line.Text, n, TextAlign.Left, axisColor, 0, 0, _axisFont.Scale);
            }
        }

        /// <summary>
        /// Writes time labels centred horizontally on their position, with their top at
        /// bottomLeft.Y, or half the time axis margin above it when divideMargin is set.
        /// </summary>
        protected void DrawTimeAxis(AdvancedDrawBatch batch, Vector2 bottomLeft, bool divideMargin)
        {
            var axisColor = this._colors[(int)DefinedColors.AxisTextColor].Value;
            for (int i = 0; i < _timeLines.Count; i++)
            {
                TimeAxisData line = _timeLines[i];

                if (line.Text.Length == 0)
                {
                    break;
                }

                // A one-character entry is skipped but, unlike an empty one, does not end the
                // loop.
                if (line.Text.Length > 1)
                {
                    float offsetY = divideMargin ? (_timeAxisMargin / 2f) : 0;
                    var position = bottomLeft + new Vector2(line.StartTextPosition, -offsetY);
                    Rectangle n = new Rectangle((int)position.X, (int)position.Y, 0, 0);
                    batch.DrawText(_axisFont.Font, line.Text, n, TextAlign.Top | TextAlign.HCenter, axisColor, 0, 0, _axisFont.Scale);
                }
            }
        }

        /// <summary>
        /// Stick views use the column colour and every other view type the line colour; the fill
        /// always uses the bottom background colour.
        /// </summary>
        internal SeriesView.Colors CreateValueColors(SeriesView.ViewType valueViewType)
        {
            return new SeriesView.Colors()
            {
	            MainColor = _colors[valueViewType == SeriesView.ViewType.Stick ? (int)DefinedColors.ValueColumnColor : (int)DefinedColors.ValueLineColor],
	            FulfillmentColor = _colors[(int)DefinedColors.ValueBackgroundColorBottom],
	            TextColor = _colors[(int)DefinedColors.ValueLabelTextColorNormal],
	            TextBackgraundColor = _colors[(int)DefinedColors.ValueLabelBackgroundColorNormal],
	            IncreaseTextColor = _colors[(int)DefinedColors.ValueLabelTextColorIncrease],
	            DecreaseTextColor = _colors[(int)DefinedColors.ValueLabelTextColorDecrease]
            };

        }

        /// <summary>
        /// Only the line and label colours are set; the other Colors members keep their defaults.
        /// </summary>
        internal SeriesView.Colors CreateLopColors()
        {
            return new SeriesView.Colors()
            {
	            MainColor = _colors[(int)DefinedColors.LopLineColor],
	            TextColor = _colors[(int)DefinedColors.LopLabelTextColor],
	            TextBackgraundColor = _colors[(int)DefinedColors.LopLabelBackgroundColor]
            };
        }

        internal SeriesView.Colors CreateVolumeColors()
        {
            return new SeriesView.Colors()
            {
	            MainColor = _colors[(int)DefinedColors.VolumeLineColor],
	            TextColor = _colors[(int)DefinedColors.VolumeLineColor],
	            TextBackgraundColor = _colors[(int)DefinedColors.VolumeLabelBackgroundColor]
            };
        }

        /// <summary>
        /// With drawAllSeries, labels are drawn from the last view back to the first, so the first
        /// view's label ends up on top; otherwise only the first view's label is drawn.
        /// </summary>
        protected void DrawPointerLabels(AdvancedDrawBatch batch, Vector2 bottomLeft, List<SeriesView> pointersViews, bool drawAllSeries)
        {
            if (pointersViews.Count == 0)
            {
                return;
            }

            var drawArgs = new DrawValueArguments(
               batch, bottomLeft, _axisFont,
               _lastValueMargin, _timeAxisHeight, _areaWithoutHeaderSize
            );

            if (drawAllSeries)
            {
                for (int i = pointersViews.Count - 1; i >= 0; i--)
                {
                    pointersViews[i].DrawLastValue(drawArgs);
                }
            }
            else
            {
                pointersViews[0].DrawLastValue(drawArgs);
            }
        }

        /// <summary>
        /// Fills the label rectangle, writes the text left-aligned and vertically centred, then
        /// draws the frame last so it stays visible over the fill.
        /// </summary>
        internal static void DrawLastValue(DrawValueArguments drawArgs)
        {
            var batch = drawArgs.Batch;
            var rect = drawArgs.CalculatePositionRectangle();

            batch.DrawRectangle(rect, drawArgs.TextBackgroundColor);
            batch.DrawText(drawArgs.Font, drawArgs.Text, rect, TextAlign.Left | TextAlign.VCenter, drawArgs.TextColor, 0, 0, drawArgs.Scale);

            var rectangleColor = drawArgs.TextFrameColor;
            batch.DrawRectangleBorder(rect, rectangleColor);
        }

        /// <summary>
        /// A flat range is widened by 10% of the absolute maximum on each side, or by 1 when that
        /// is zero: 50 becomes 45 to 55 and 0 becomes -1 to 1. The widened bounds are written back
        /// through the ref parameters, and a flat range always takes the simple path.
        /// </summary>
        protected int GenerateValueAxis(float height, float add, bool roundMinMax, ref float minValue, ref float maxValue)
        {
            if (Option(ChartOptions.SimpleValueAxis) || minValue==maxValue)
            {
                if (minValue == maxValue)
                {
                    var value = Math.Abs(maxValue * 0.1f);
                    if (value == 0)
                    {
                        value = 1;
                    }
                    maxValue += value;
                    minValue -= value;
                }

                return GenerateSimpleValueAxis(height, add, minValue, maxValue);
            }
            else
            {
                return GenerateFullValueAxis(height, add, roundMinMax, ref minValue, ref maxValue);
            }
        }

        /// <summary>
        /// Half the range as the grid step gives ticks at the minimum, the middle and the maximum,
        /// for example 45, 50 and 55.
        /// </summary>
        private int GenerateSimpleValueAxis(float height, float add, float minValue, float maxValue)
        {
            double gridSize = (maxValue - minValue) / 2.0;
            return GenerateYAxisTexts(height, minValue, maxValue, gridSize, add);
        }

        /// <summary>
        /// Writes the text and grid positions into an existing entry; the index must already exist
        /// in the list.
        /// </summary>
        protected void UpdateLine(List<AxisData> lines, int index, float textPos, float gridPos)
        {
            AxisData data = lines[index];
            data.StartTextPosition = textPos;
            data.GridLinePosition = gridPos;
        }

        /// <summary>
        /// Chooses a grid step from the sequence 10^m, 10^m/2, 10^(m-1), and so on, stopping by
        /// pixel spacing between grid lines, then optionally snaps min and max outward to multiples
        /// of the chosen step.
        /// </summary>
        protected int GenerateFullValueAxis(float height, float add, bool roundMinMax, ref float minValue, ref float maxValue)
        {
            // For positive values these factors push max up and min down a little, so a bound that
            // lies exactly on a grid multiple rounds out to the next multiple instead of sitting
            // on the edge.
            float mm = 1.000001f;
            float MM = 0.999999f;

            bool equalMinMax = maxValue == minValue;

            if (roundMinMax)
            {
                maxValue *= mm;
                minValue *= MM;
            }

            // The equality test uses the values from before scaling, so with roundMinMax the ref
            // values have already been changed when this returns 0.
            if (equalMinMax)
            {
                return 0;
            }

            double range = maxValue - minValue;

            // Starts one power of ten above the range: a range of 37 gives log10 about 1.57,
            // truncated to 1, so the first step is 100.
            int magnitudeOrder = (int)Math.Log10(range) + 1;
            int upperMargin = 0;
            int lowerMargin = 0;

            int diff = 0;

            double gridSize = 0.0;
            double minimumMin = 0.0;
            double minimumMax = 0.0;
            double latestGridSize = 0.0;
            double minimumTol = 0.0;
            double maximumTol = 0.0;

            int oddOrEven = 0;

            float maximumHeight = height;
            float singleHeight = _axisFont.Font.Height * _axisFont.Scale;

            // A step is accepted only once its spacing in pixels stays above about 1.25 label
            // heights; above 2.5 heights the loop keeps refining.
            upperMargin = (int)(singleHeight * 1.25);
            lowerMargin = (int)(singleHeight * 2.5);

            // Each pass first saves the previous pass's step and snapped bounds, and those saved
            // values are the ones used after the loop.
            do
            {
                latestGridSize = gridSize;
                minimumTol = minimumMin;
                maximumTol = minimumMax;

                // oddOrEven alternates between 0 and 1, so steps go 100, 50, 10, 5, 1, 0.5 as
                // magnitudeOrder drops every second pass.
                gridSize = (Math.Pow(10, magnitudeOrder) / (oddOrEven + 1));
                minimumMin = Math.Floor(minValue / gridSize) * gridSize;
                minimumMax = Math.Ceiling(maxValue / gridSize) * gridSize;
                // Pixel spacing between grid lines for this step across the full height.
                diff = (int)(maximumHeight * gridSize / range);

                oddOrEven++;
                oddOrEven %= 2;

                if (oddOrEven == 0)
                {
                    magnitudeOrder--;
                }
            }
            // Refinement continues while spacing exceeds the upper margin and either spacing is
            // still above the lower margin, this was the first pass, or the previous snapped range
            // was more than about 4/3 of the data range. With min 10, max 47, height 200 and 16
            // pixel text, spacing runs 540, 270, 54, 27; at 27 the loop stops and step 10 with
            // bounds 10 to 50 from the pass before is used.
            while (diff > upperMargin &&
                  (diff > lowerMargin ||
                   latestGridSize == 0 ||
                   (maxValue - minValue) / (maximumTol - minimumTol) < 0.75));

            // aktualizacja zmiennych
            if (maximumTol == minimumTol)
            {
                // Equal saved bounds can only come from a loop that stopped on its first pass,
                // when they are still 0; the current pass's values are used instead.
                minimumTol = minimumMin;
                maximumTol = minimumMax;
                latestGridSize = gridSize;
            }

            float gridSizeForScale = (float)(latestGridSize);

            // With rounding, the snapped bounds replace the caller's min and max, so the axis
            // starts and ends on grid multiples.
            if (roundMinMax)
            {
                float minValueForScale = (float)(minimumTol);
                float maxValueForScale = (float)(maximumTol);
                 
                minValue = minValueForScale;
                maxValue = maxValueForScale;
            }

            return GenerateYAxisTexts(maximumHeight, minValue, maxValue, gridSizeForScale, add);
        }

        /// <summary>
        /// Writes label text and pixel positions for every tick from minValue to maxValue, then
        /// merges repeated labels, and returns the widest value label width measured so far.
        /// </summary>
        private int GenerateYAxisTexts(float height, float minValue, float maxValue, double gridSize, float add)
        {
            int precision = 0;
            
            // Counts, for each tick, the decimal digits before the first zero, up to _minPrec:
            // with _minPrec 4, 2.5 gives 1, 10 gives 0 and 2.05 gives 0. The largest count becomes
            // the precision.
            for (double i = minValue; i <= maxValue; i += gridSize)
            {
                double val = i;
                int count = 0;

                for(int j = 0; j < _minPrec; j++)
                {
                    val *= 10;
                    if(((long)val) % 10 == 0)
                    {
                        break;
                    }
                    count++;
                }

                precision = Math.Max(count, precision);
            }

            // Keeps at most two digits fewer than _minPrec: with _minPrec 4 and precision 0 the
            // format becomes two decimals.
            if((_minPrec - precision) > 2)
            {
                precision = _minPrec - 2;
            }

            string format = "{0:n" + precision.ToString() + "}";
            
            double endEx = maxValue + float.Epsilon;
            double yAxisSize = maxValue - minValue;

            // When the range is not a whole number of steps (within 0.01), the step is recomputed
            // so the range splits into the rounded count of steps, never fewer than 3; a range of
            // 37 with step 10 gives 3.7, so 4 steps of about 9.25. The small e keeps the last tick
            // from passing the maximum.
            if(IsEnlarged)
            {
                double multiplesSize = yAxisSize / gridSize;
                if(multiplesSize < 1 || multiplesSize % ((int)multiplesSize) > 0.01)
                {
                    var n = System.Convert.ToInt64(multiplesSize);
                    float e = 0.00001f;

                    if (n < 3)
                    {
                        n = 3;
                    }

                    gridSize = (yAxisSize - e) / n;
                }
            }

            // Truncated step count; the four spare entries cover the tick at the minimum and float
            // rounding in the loops. For a range of 37 with step 10 this is 3, so 7 entries.
            int linesCount = (int)((maxValue - minValue) / gridSize);
            int valueAxisIndex = 0;

            InitStringBuilders(_valueLines, linesCount + 4);
            // The first and last entries are used only to measure the widths of the minimum and
            // maximum labels; the second InitStringBuilders call clears them again.
            var sb = _valueLines.First().Text;
            var sbend = _valueLines.Last().Text;
            var axisSize = Math.Max(NumberFormatter.FormatNumber(sb, format, _maxValueAxisWidth, _axisFont, minValue),
                                    NumberFormatter.FormatNumber(sbend, format, _maxValueAxisWidth, _axisFont, maxValue)) + 2;
            

            // The measured width plus 2 is clamped between the three-digit and seven-digit widths
            // measured in Init.
            axisSize = Math.Max(_minValueAxisWidth, axisSize);
            axisSize = Math.Min(_maxValueAxisWidth, axisSize);

            InitStringBuilders(_valueLines, linesCount + 4);

            for (double i = minValue; i <= endEx; i += gridSize)
            {
                // Maps the tick linearly into pixels above bottomLeft: with min 10, range 37,
                // height 200 and add 5, tick 20 lands at about 59.05.
                float scaledPosition = (float)((i - minValue) / yAxisSize * height + add);

                if (IsEnlarged)
                {
                    var valueSpace = NumberFormatter.FormatNumber(
                        _valueLines[valueAxisIndex].Text,
                        format,
                        axisSize,
                        _axisFont,
                        i
                    );

                    _theLongestAxisValueLabelWidth = Math.Max(valueSpace, _theLongestAxisValueLabelWidth);
                   
                }
                else
                {
                    // A single space keeps the entry non-empty, so the grid line is still drawn
                    // while no number is shown.
                    _valueLines[valueAxisIndex].Text.Append(" ");
                }

                UpdateLine( _valueLines, valueAxisIndex, scaledPosition, scaledPosition);
                valueAxisIndex++;
            }

            // Moves label tops relative to their grid lines, since DrawValueAxis treats the
            // position as the text top: the bottom label moves up one line plus a pixel so it sits
            // above the bottom line, the middle ones move up half a line so they are centred on
            // their lines, and the top label is left hanging just below the top line.
            if(valueAxisIndex > 2)
            {
                float charHight = _axisFont.MeasureString("0").Y;
                var valueLine = _valueLines[0];
                UpdateLine(_valueLines, 0, (float)Math.Ceiling(valueLine.StartTextPosition + charHight + 1), valueLine.GridLinePosition);
                for (int i = 1; i < valueAxisIndex-1; i++)
                {
                    valueLine = _valueLines[i];
                    UpdateLine(_valueLines, i, valueLine.StartTextPosition + charHight / 2.0f, valueLine.GridLinePosition);
                }
            }

            // Only the filled entries are compared; removal shifts the later entries, including
            // the unused ones, down the list.
            CullDuplicatesFromValueAxis(valueAxisIndex);
            return _theLongestAxisValueLabelWidth;
        }

        /// <summary>
        /// Removes the later of two adjacent entries with equal text, so labels "1.0", "1.0", "1.5"
        /// keep the first "1.0" with its position and drop the second; the list shrinks until
        /// InitStringBuilders grows it again.
        /// </summary>
        protected void CullDuplicatesFromValueAxis(int lastValueId)
        {
            int i = 0;
            while (i < _valueLines.Count - 1)
            {
                if (i >= (lastValueId - 1))
                {
                    break;
                }

                if (_valueLines[i].Text.Equals(_valueLines[i + 1].Text))
                {
                    _valueLines.RemoveAt(i + 1);
                    lastValueId--;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Lets each view build its last-value label with the shared precision format and widens
        /// the longest-label width to fit.
        /// </summary>
        protected void GenerateLastValuesForPointers(List<SeriesView> pointersViews, int axisSize)
        {
            for (int j = 0; j < pointersViews.Count; j++)
            {
                _theLongestAxisValueLabelWidth = Math.Max(_theLongestAxisValueLabelWidth,
                    pointersViews[j].GenerateLastValues(axisSize, _precisionFormat, _axisFont));
            }
        }

        /// <summary>
        /// 0 when there is no zoom manipulator.
        /// </summary>
        protected int DisplayCount
        {
            get
            {
                if (_zoomManipulator != null)
                {
                    return _zoomManipulator.DisplayCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// -1 when there is no zoom manipulator, as for LastIndex below.
        /// </summary>
        protected int FirstIndex
        {
            get
            {
                if (_zoomManipulator != null)
                {
                    return _zoomManipulator.FirstIndex;
                }
                return -1;
            }
        }

        protected int LastIndex
        {
            get
            {
                if (_zoomManipulator != null)
                {
                    return _zoomManipulator.LastIndex;
                }
                return -1;
            }
        }

        /// <summary>
        /// Needs a non-null model whenever a manipulator is present, since it reads the model's
        /// record count.
        /// </summary>
        protected void MoveIndices()
        {
            if (_zoomManipulator != null)
            {
                _zoomManipulator.MoveIndices(_model.RecordCount);
            }
        }

        /// <summary>
        /// Does nothing without a zoom manipulator.
        /// </summary>
        protected void UpdateManipulatorWidth(int width)
        {
            if (_zoomManipulator != null)
            {
                _zoomManipulator.SetWidth(width);
            }
        }
    }
}

/*
 * Lays out and draws the shared part of a date-by-value chart: a value axis with rounded tick
 * steps on the left, one time cell per data point along the bottom, and the grid and labels for
 * both. A subclass's Regenerate is expected to call GetInitialChartArea, ComputeValueAxis and
 * ComputeTimeAxis in that order, each narrowing the same rectangle, and then map values with
 * PositionFromValue. PositionFromValue reads the ticks that ComputeValueAxis left in _valueAxis.
 * Layout is done in local coordinates with a zero origin, and Draw reruns it only when the target
 * size changes or the data's regenerate flag is set, adding the screen position to every point it
 * draws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi.Logic;
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Xml;

namespace Welralin.FenveTec.Views
{
    abstract class MacroCalendarChartPresenter
    {
        /// <summary>
        /// One tick or cell line. Offset is a pixel position in local chart coordinates, vertical
        /// on the value axis and horizontal on the time axis. Text is the label drawn there and is
        /// empty when there is none. Value is the tick's number on the value axis and 0 on the time
        /// axis.
        /// </summary>
        public class GridElement
        {
            public int Offset;
            public string Text;
            public double Value;
        }

        /// <summary>
        /// Size the layout was last built for; Draw compares it with the current bounds so that a
        /// resize rebuilds the axes.
        /// </summary>
        private Point _generatedSize = Point.Zero;

        protected MacroCalendarChartData _chartData;
        protected UiFont _font;
        protected ColorWrapper _textColor;
        protected ColorWrapper _gridColor;
        protected ColorWrapper _chartColor;

        private Length _axesSpace;
        private Length _axesMargin;

        /// <summary>
        /// Ticks ordered from the lowest value at the bottom to the highest at the top;
        /// PositionFromValue relies on the first and last entries being the ends of the range.
        /// </summary>
        protected List<GridElement> _valueAxis =  new List<GridElement>();
        /// <summary>
        /// One entry per data point at its cell's left edge, followed by one or two closing grid
        /// lines.
        /// </summary>
        protected List<GridElement> _timeAxis = new List<GridElement>();
        /// <summary>
        /// Plot rectangle left after both axes have taken their space; Regenerate is expected to
        /// store it so Draw can use it for the extents of the grid lines and labels.
        /// </summary>
        protected Rectangle _chartArea = Rectangle.Empty;

        /// <summary>
        /// Tick labels use en-US digits with a space as the group separator, so 12345 formats as
        /// "12 345" whatever the device culture is.
        /// </summary>
        private static System.Globalization.CultureInfo NumericCulture;

        static MacroCalendarChartPresenter()
        {
            NumericCulture = new CultureInfo("en-US");
            NumericCulture.NumberFormat.NumberGroupSeparator = " ";
        }

        protected MacroCalendarChartPresenter(MacroCalendarChartData data)
        {
            _chartData = data;
        }

        /// <summary>
        /// Resolves the values stored by Parse. Each color falls back to the default label text
        /// color, AxesSpace falls back to zero and AxesMargin to a fixed default length.
        /// </summary>
        public virtual void Init(UiController controller, object binding, DefinitionFileWithStyle file)
        {
            string fontName = file["Font"] as string;
            int fontSize = DefinitionResolver.Get<int>(controller, binding, file["FontSize"]);
            int fontSpacing = DefinitionResolver.Get<int>(controller, binding, file["FontSpacing"]);
            _font = new UiFont(fontName, fontSize, fontSpacing);

            _textColor = DefinitionResolver.GetColorWrapper(controller, binding, file["TextColor"]) ?? UiLabel.DefaultTextColor;
            _gridColor = DefinitionResolver.GetColorWrapper(controller, binding, file["GridColor"]) ?? UiLabel.DefaultTextColor;
            _chartColor = DefinitionResolver.GetColorWrapper(controller, binding, file["ChartColor"]) ?? UiLabel.DefaultTextColor;
            _axesSpace = DefinitionResolver.Get<Length>(controller, binding, file["AxesSpace"], Length.Zero);
            _axesMargin = DefinitionResolver.Get<Length>(controller, binding, file["AxesMargin"], new Length(5,0,0,0,0d));

        }

        /// <summary>
        /// Parses the chart definition.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="file">The file.</param>
        public static void Parse(XNode node, DefinitionFile file)
        {
            DefinitionParser parser = new DefinitionParser(node);
            file["Font"]                = parser.ValueOrNull("Font");
            file["FontSize"]            = parser.ParseInt("FontSize");
            file["FontSpacing"]         = parser.ParseInt("FontSpacing");
            file["AxesSpace"]           = parser.ParseLength("AxesSpace");
            file["AxesMargin"]          = parser.ParseLength("AxesMargin");
            // Stored here but only read by subclasses that draw a line.
            file["ChartLineWidth"]      = parser.ParseLength("ChartLineWidth");
            file["TextColor"]           = parser.ParseColor("TextColor");
            file["GridColor"]           = parser.ParseColor("GridColor");
            file["ChartColor"]          = parser.ParseColor("ChartColor");
        }

        /// <summary>
        /// Gets the value range.
        /// </summary>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        protected bool GetValueRange(out double minValue, out double maxValue)
        {
            minValue = double.MaxValue;
            maxValue = double.MinValue;
            // With no data the out values stay at the inverted extremes and false is returned.
            if (_chartData.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < _chartData.Count; i++)
            {
                var chartPoint = _chartData[i];
                minValue = Math.Min((double)chartPoint.Value, minValue);
                maxValue = Math.Max((double)chartPoint.Value, maxValue);
            }
            return true;
        }

        /// <summary>
        /// Same scan as GetValueRange, over the point dates; returns false and inverted extremes
        /// when there is no data.
        /// </summary>
        protected bool GetDateRange(out DateTime minDate, out DateTime maxDate)
        {
            minDate = DateTime.MaxValue;
            maxDate = DateTime.MinValue;
            if (_chartData.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < _chartData.Count; i++)
            {
                var chartPoint = _chartData[i];
                minDate = chartPoint.Date < minDate ? chartPoint.Date : minDate;
                maxDate = chartPoint.Date > maxDate ? chartPoint.Date : maxDate;
            }
            return true;
        }

        /// <summary>
        /// Reserves a strip at the bottom for the date labels, one text line height plus the axes
        /// margin; X, Y and Width are unchanged.
        /// </summary>
        protected void GetInitialChartArea(ref Rectangle chartArea)
        {
            int heightOffset = (int) Math.Ceiling(_font.MeasureString("00").Y);
            chartArea.Height -= heightOffset + _axesMargin.Compute(chartArea.Height);
        }

        /// <summary>
        /// Chooses a tick step and fills _valueAxis. Then it shrinks chartArea from the left by the
        /// widest label and centres it vertically so that its top and bottom coincide with the top
        /// and bottom ticks.
        /// </summary>
        protected void ComputeValueAxis(ref Rectangle chartArea)
        {
            _valueAxis.Clear();
            double minValue, maxValue;
            GetValueRange(out minValue, out maxValue);
            bool oneValue = false;
            // When all values are equal the search loop is skipped and the step stays at half the
            // padded range, which gives three ticks; for example, all values 10 pad to 9.9..10.1
            // with a step of 0.1.
            oneValue = (minValue == maxValue);
            // Padding by 1% of each magnitude widens the range and keeps extreme points off the frame.
            minValue -= Math.Abs(minValue) * 0.01;
            maxValue += Math.Abs(maxValue) * 0.01;
            // Only a zero range survives padding unchanged (all values 0), and it is replaced by
            // -1..1, which gives a step of 1.
            if (minValue == maxValue)
            {
                minValue = -1;
                maxValue = 1;
            }
            // The search starts one order of magnitude above the range; for example, range 75.99
            // gives log10 1.88, truncated to 1, so 2.
            int exponent = (int)Math.Log10(Math.Abs(maxValue - minValue)) + 1;
            double fraction = 0;
            int inOneFraction =2;
            double start = minValue;
            double end = maxValue;
            fraction = (end - start) / 2; 
            // Tries steps 10^e/2, 10^e/5, 10^(e-1), 10^(e-1)/2 and so on, each smaller than the
            // last. It stops at the first step that splits the range, rounded outward to whole
            // steps, into at least four intervals. Example: values 12..87 pad to 11.88..87.87 and
            // e is 2. Step 50 gives 0..100 with only 2 intervals; step 20 gives 0..100 with 5, so
            // the ticks are 0, 20, ..., 100.
            while (!oneValue)
            {
                if (inOneFraction == 1)
                {
                    exponent--;
                }
                fraction = Math.Pow(10, exponent) / inOneFraction;
                switch (inOneFraction)
                {
                    case 1: inOneFraction = 2; break;
                    case 2: inOneFraction = 5; break;
                    case 5: inOneFraction = 1; break;
                }
                start = Math.Floor(minValue/fraction) * fraction;
                end = Math.Ceiling(maxValue / fraction) * fraction;
                if ((end - start) / fraction >= 4)
                {
                    break;
                }
            }
            int maxTicWidth = 0;
            // Decimal places follow the step: 20 gives ceil(-1.3) = -1, clamped to 0; 0.5 and 0.1
            // give 1; 0.05 gives 2.
            exponent = (int)Math.Ceiling(-Math.Log10(fraction));
            exponent = Math.Max(0, exponent);
            // Builds a composite format such as "{0:n1}"; the doubled braces become literal
            // braces.
            string numericFormat = string.Format("{{0:n{0}}}", exponent);
            int numberOfFractions = (int)Math.Round((end - start) / fraction);
            int halfTicHeight = (int)Math.Ceiling(_font.MeasureString("00").Y);
            // Vertical length given to the ticks: the area height minus one and a half text line
            // heights and minus the axes space.
            int axisLength = chartArea.Height - (int)(1.5 * halfTicHeight) -  _axesSpace.Compute(chartArea.Height);

            // Integer division rounds the spacing down, so the ticks may span a few pixels less
            // than axisLength; the centring below uses the span actually produced.
            int lineSpacing = axisLength/ numberOfFractions;

            // Ticks are placed from the bottom, with the lowest value at axisLength, upwards;
            // yOffsetForChartArea ends as the top tick's offset.
            int yOffset = axisLength;
            int  yOffsetForChartArea = axisLength;
            int ticCount = 0;
            // Half a step of tolerance lets the last tick survive float accumulation error when
            // currentValue lands almost exactly on end.
            for (double currentValue = start; currentValue <= end + fraction / 2; currentValue += fraction)
            {
                var ticText = string.Format(NumericCulture, numericFormat, currentValue);
                int ticWidth = (int)Math.Ceiling(_font.MeasureString(ticText).X);
                maxTicWidth = Math.Max(maxTicWidth, ticWidth);
                _valueAxis.Add(new GridElement { Offset = yOffset,  Text = ticText, Value = currentValue});
                yOffsetForChartArea = yOffset;
                yOffset -= lineSpacing;
                ticCount++;
            }

            // Labels are right-aligned at the plot's left edge, so the widest label plus the
            // margin is cut from the left.
            maxTicWidth += _axesMargin.Compute(chartArea.Width);

            chartArea.Width -= maxTicWidth;
            chartArea.X += maxTicWidth;
            // Example: height 200, text height 16 and no axes space give axisLength 176, and five
            // intervals give spacing 35 with ticks at 176..1. The span is 175, and Center is read
            // before Height changes, so Y becomes 100 - 87 = 13. Every offset then moves down by
            // 12, so the ticks run from 13 to 188 and match the area's top and bottom.
            int chartBoundsHeight = lineSpacing * (ticCount - 1);
            chartArea.Y = chartArea.Center.Y - chartBoundsHeight / 2;
            chartArea.Height = chartBoundsHeight;
            int moveUp = chartArea.Y - yOffsetForChartArea;
            for (int i = 0; i < _valueAxis.Count; i++)
            {
                _valueAxis[i].Offset += moveUp;
            }
        }

        /// <summary>
        /// Computes the time axis.
        /// </summary>
        /// <param name="chartArea">The chart area.</param>
        /// <param name="startOffsetX">The start offset x.</param>
        /// <param name="timeCellSize">Size of the x cell.</param>
        protected void ComputeTimeAxis(ref Rectangle chartArea, out int startOffsetX, out int timeCellSize)
        {
            chartArea.Width -= 1;
            _timeAxis.Clear();
            // Each data point gets a cell of equal whole-pixel width. Cells are right-aligned, so
            // the remainder of the division is left as a gap on the left; for example, width 299
            // and 7 points give 42-pixel cells and a 5-pixel gap.
            timeCellSize = chartArea.Width / _chartData.Count;

            int usedWidth = (timeCellSize * _chartData.Count);
            startOffsetX = chartArea.Right - usedWidth;
            // If that gap is narrower than the axes space, the area's left edge moves onto the
            // first cell.
            if (startOffsetX - chartArea.X < _axesSpace.Compute(0))
            {
                chartArea.X = startOffsetX;
                chartArea.Width -= startOffsetX - chartArea.X;
            }
            int xOffset = startOffsetX;
            // Right edge of the last placed label; the very low start lets the first cell always
            // try a label.
            int imageRight = -1000;

            for (int i = 0; i < _chartData.Count; i++)
            {
                var chartPoint = _chartData[i];
                var axisText = string.Empty;
                // A cell gets a date label only if it starts at or after the previous label's end
                // plus one space width, so labels do not overlap. For example, with 20-pixel cells
                // and 45-pixel labels including the space, labels land on the 1st, 4th and 7th
                // cells.
                if (xOffset >= imageRight)
                {
                    axisText = DateTimeHelper.FormatShortDateNumericWithoutYear(chartPoint.Date);
                    int width = (int)Math.Ceiling(_font.MeasureString(axisText).X);
                    // A label that would run past the area's right edge is blanked; imageRight
                    // then advances only by one space width, so the next cell tries again.
                    if (xOffset + width > chartArea.Right)
                    {
                        axisText = string.Empty;
                    }
                    width = (int)Math.Ceiling(_font.MeasureString(axisText + " ").X);
                    imageRight = xOffset + width;   
                }
                _timeAxis.Add(new GridElement { Offset = xOffset, Text = axisText, Value = 0 });
                xOffset += timeCellSize;
            }

            // When a gap remains on the left, an extra grid line marks the area's left edge.
            if (startOffsetX - chartArea.X > 0)
            {
                _timeAxis.Add(new GridElement { Offset = chartArea.X, Text = string.Empty, Value = 0 });
            }
            // The area now ends at the last cell's right edge, where the closing grid line below
            // is drawn.
            chartArea.Width = xOffset - chartArea.X;

            _timeAxis.Add(new GridElement { Offset = xOffset, Text = string.Empty, Value = 0 });
        }

        /// <summary>
        /// Maps a value linearly between the first tick (lowest value, bottom) and the last tick
        /// (highest value, top); values outside that range extrapolate past the ticks. Example:
        /// with ticks 0 at 188 and 100 at 13, the value 60 gives 0.6·13 + 0.4·188 = 83. With a
        /// single tick, that tick's offset is returned.
        /// </summary>
        protected int PositionFromValue(double value)
        {
            double minValue = _valueAxis[0].Value;
            double maxValue = _valueAxis.Last().Value;
            if (minValue == maxValue)
            {
                return _valueAxis[0].Offset;
            }
            double percentage = (value - minValue) / (maxValue - minValue);
            return (int)(_valueAxis.Last().Offset * percentage + (1 - percentage) * _valueAxis[0].Offset);
        }

        /// <summary>
        /// Rebuilds all axis and chart geometry for bounds with a zero origin; Draw calls it while
        /// holding the lock on the chart data.
        /// </summary>
        protected abstract void Regenerate(Rectangle bounds);

        /// <summary>
        /// Draws the specified batch.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="screenBounds">The screen bounds.</param>
        /// <param name="opacity">The opacity.</param>
        public virtual void Draw(AdvancedDrawBatch batch, Rectangle screenBounds, float opacity)
        {
            // The flag is read under the lock on the data object, the same lock that is held while
            // Regenerate reads the data.
            bool regenerate = false;
            lock (_chartData)
            {
                regenerate = _chartData.RegenerateChart;
            }
            if (_generatedSize != screenBounds.Size || regenerate) 
            {
                _generatedSize = screenBounds.Size;
                _chartData.OnChartRegenerated();
                lock (_chartData)
                {
                    // Layout is built at the origin and the screen position is added when drawing,
                    // so moving the view without resizing does not rebuild it.
                    Regenerate(new Rectangle(0, 0, screenBounds.Width, screenBounds.Height));
                }
            }

            Point position = screenBounds.Location;
            int minValueOffset = int.MaxValue;
            int maxValueOffset = int.MinValue;
            // Grid and text colors are scaled by opacity so that they fade with the view.
            Color gridColor = _gridColor.Value * opacity;
            Color textColor = _textColor.Value * opacity;
            int valueAxisMargin = _axesMargin.Compute(screenBounds.Width) + 1;
            int timeAxisMargin = _axesMargin.Compute(screenBounds.Height) + 1;
            for (int i = 0; i < _valueAxis.Count; i++)
            {
                var element = _valueAxis[i];
                minValueOffset = Math.Min(element.Offset, minValueOffset);
                maxValueOffset = Math.Max(element.Offset, maxValueOffset);
                // One horizontal grid line per tick, starting one pixel left of the plot area.
                batch.DrawLine(new Point(_chartArea.X - 1, element.Offset) + position, new Point(_chartArea.Right, element.Offset) + position, gridColor);
            }
            int axesSpace = _axesSpace.Compute(screenBounds.Width);
            for (int i = 0; i < _valueAxis.Count; i++)
            {
                var element = _valueAxis[i];
                // Value labels are right-aligned and vertically centred on their tick, one margin
                // plus a pixel to the left of the plot.
                batch.DrawText(_font.Font, element.Text, new Point(_chartArea.X - valueAxisMargin, element.Offset) + position, TextAlign.MiddleRight, textColor, _font.Spacing, 0f, _font.Scale);
            }
            for (int i = 0; i < _timeAxis.Count; i++)
            {
                var element = _timeAxis[i];
                // One vertical grid line per time element, across the plot's height.
                batch.DrawLine(new Point(element.Offset, _chartArea.Y) + position, new Point(element.Offset, _chartArea.Bottom) + position, gridColor);
            }
            for (int i = 0; i < _timeAxis.Count; i++)
            {
                var element = _timeAxis[i];
                // Date labels start at their cell's left edge, one margin plus a pixel below the
                // plot.
                batch.DrawText(_font.Font, element.Text, new Point(element.Offset, _chartArea.Bottom + timeAxisMargin) + position, TextAlign.TopLeft, textColor, _font.Spacing, 0f, _font.Scale);
            }
        }
    }
}

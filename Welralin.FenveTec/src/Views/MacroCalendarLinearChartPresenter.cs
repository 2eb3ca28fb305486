/*
 * Draws the data as a polyline over the shared grid. Regeneration lays out the axes and then
 * places one point at the horizontal centre of each time cell, at the height PositionFromValue
 * gives for its value. Drawing joins consecutive points with segments in the chart color.
 */
using System.Collections.Generic;
using Welralin.FenveTec.DataObject;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;

namespace Welralin.FenveTec.Views
{
    class MacroCalendarLinearChartPresenter: MacroCalendarChartPresenter
    {
        private List<Point> _line = new List<Point>();
        private Length _lineWidth = Length.Zero;

        public MacroCalendarLinearChartPresenter(MacroCalendarChartData data)
            :base(data)
        {
        }

        public override void Init(UiController controller, object binding, DefinitionFileWithStyle file)
        {
            base.Init(controller, binding, file);
            _lineWidth = DefinitionResolver.Get<Length>(controller, binding, file["ChartLineWidth"], Length.Zero);
        }

        protected override void Regenerate(Rectangle bounds)
        {
            Rectangle chartArea = bounds;
            GetInitialChartArea(ref chartArea);
            // Order matters: the value axis needs the height left after the date strip, and the
            // time axis divides the width left after the value labels.
            ComputeValueAxis(ref chartArea);
            int startOffsetX, xAxisCellSize;
            ComputeTimeAxis(ref chartArea, out startOffsetX, out xAxisCellSize);
            _chartArea = chartArea;
            _line.Clear();
            // The first point sits half a cell right of the first cell's left edge; for example,
            // 40-pixel cells starting at 10 put points at x 30, 70 and 110.
            int xOffset = startOffsetX + xAxisCellSize / 2;
            for (int i = 0; i < _chartData.Count; i++)
            {
                int yOffset = PositionFromValue(_chartData[i].Value);
                _line.Add(new Point(xOffset, yOffset));
                xOffset += xAxisCellSize;
            }
        }

        public override void Draw(AdvancedDrawBatch batch, Rectangle screenBounds, float opacity)
        {
            base.Draw(batch, screenBounds, opacity);
            Point position = screenBounds.Location;
            Color lineColor = _chartColor.Value * opacity;
            int lineWidth = _lineWidth.Compute(0);
            // N points give N-1 segments, and fewer than two points draw no line.
            for (int i = 0; i < _line.Count - 1; i++)
            {
                Point start = _line[i] + position;
                Point end = _line[i + 1] + position;
                batch.DrawTextureLine(start, end, lineColor, lineWidth);
            }
        }
    }
}

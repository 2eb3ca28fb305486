/*
 * Builds a block (bar) chart from the chart data and draws it. Regenerate lays out the value and
 * time axes, then stores one rectangle per data point in local coordinates. Each rectangle runs
 * from the zero line, held inside the chart area, to the point's value position. Draw moves each
 * stored rectangle by the screen origin and fills it with the chart colour scaled by opacity, so
 * it only shows what the last Regenerate stored.
 */
using System;
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Welralin.FenveTec.DataObject;
using System.Collections.Generic;

namespace Welralin.FenveTec.Views
{
    class MacroCalendarBlockChartPresenter : MacroCalendarChartPresenter
    {
        public MacroCalendarBlockChartPresenter(MacroCalendarChartData data)
            : base(data)
        {

        }

        public override void Init(UiController controller, object binding, DefinitionFileWithStyle file)
        {
            base.Init(controller, binding, file);
        }

        List<Rectangle> _blocks = new List<Rectangle>();

        protected override void Regenerate(Rectangle bounds)
        {
            Rectangle rc = bounds;

            GetInitialChartArea(ref rc);

            ComputeValueAxis(ref rc);
            ComputeTimeAxis(ref rc, out int topY, out int timeUnitWidth);

            _chartArea = rc;

            _blocks.Clear();

            // Blocks are 60% of a time unit wide, in integer math: a unit width of 20 gives 12,
            // and since xPos advances by the full 20 an 8-pixel gap is left between blocks.
            int blockSize = timeUnitWidth * 6 / 10;

            // The first block starts at the topY value handed back by ComputeTimeAxis, and each
            // later block is one time unit further right.
            int xPos = topY;
            int yOrigin = PositionFromValue(0);
            // Clamping the zero line into the chart area means that when zero is off-chart, every
            // block grows from the nearest edge instead of from outside the area.
            yOrigin = Math.Min(rc.Bottom, Math.Max(rc.Top, yOrigin));

            for (int i = 0; i < _chartData.Count; i++)
            {
                int h = PositionFromValue(_chartData[i].Value);

                Rectangle rcBlock;

                if (h > yOrigin)
                {
                    rcBlock = new Rectangle(xPos, yOrigin, blockSize, h - yOrigin);
                }
                else if (h < yOrigin)
                {
                    rcBlock = new Rectangle(xPos, h, blockSize, yOrigin - h);
                }
                else
                {
                    // A value that maps exactly onto the zero line gets a 3-pixel-high marker
                    // centred on that line, so zero values stay visible.
                    rcBlock = new Rectangle(xPos, h - 1, blockSize, 3);
                }

                _blocks.Add(rcBlock);

                xPos += timeUnitWidth;
            }
        }

        public override void Draw(AdvancedDrawBatch batch, Rectangle screenBounds, float opacity)
        {
            base.Draw(batch, screenBounds, opacity);

            Microsoft.Xna.Framework.Color color = _chartColor.Value * opacity;

            foreach(Rectangle rc in _blocks)
            {
                Rectangle block = rc;
                // Blocks are stored relative to the view, so they are offset by the screen origin
                // on every draw rather than when they are built.
                block.Offset(screenBounds.X, screenBounds.Y);

                batch.DrawRectangle(block, color);
            }
        }


    }
}

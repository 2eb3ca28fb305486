/*
 * Draws aggregated data as vertical bars with an open tick. It can work from four source series or
 * from a single series. Drawing happens only when both the decrease and increase colors are set:
 * the bars as triangles, then the ticks as lines.
 */
using Sitana.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.Charts
{
    internal class ColumnView : BigElementsView<Column>
    {
        /// <summary>
        /// Passes the same list four times, so every bucket's open, low, high and close come from
        /// the main series alone.
        /// </summary>
        internal ColumnView(int size, List<double> mainSeries, Colors colors)
            : this(size, mainSeries, mainSeries, mainSeries, mainSeries, colors)
        {
        }

        internal ColumnView(int size, List<double> mainSeries, List<double> openSeries, List<double> minSeries, List<double> maxSeries, Colors colors)
            : base(ViewType.ColumnWithBase, size, mainSeries, openSeries, minSeries, maxSeries, colors)
        {
        }

        internal override void OnDraw(DrawSeriesViewArguments drawArgs)
        {
            if (_aggregationParams.DisplayCount > 0)
            {
                UpdateIfMust(drawArgs.bottomLeft);
                // With either color missing, nothing is drawn at all.
                if (_colors.DecreaseColor != null && _colors.IncreaseColor != null)
                {
                    drawArgs.batch.BeginPrimitive(PrimitiveType.TriangleList, null);
                    for (int i = 0; i < _elements.Length; i++)
                    {
                        _elements[i].DrawRectangle(drawArgs.batch, _colors.DecreaseColor.Value, _colors.IncreaseColor.Value);
                    }

                    // Flush is called so the bar triangles go out before the batch switches to
                    // lines.
                    drawArgs.batch.Flush();
                    drawArgs.batch.BeginPrimitive(PrimitiveType.LineList, null);

                    for (int i = 0; i < _elements.Length; i++)
                    {
                        _elements[i].DrawLines(drawArgs.batch, _colors.DecreaseColor.Value, _colors.IncreaseColor.Value);
                    }
                }
            }
        }

    }

}

/*
 * Draws aggregated data as candlesticks. It uses the shared element pipeline of its base class and
 * adds only the drawing step. That step fills the bodies as triangles first, then draws the wicks
 * as lines on top.
 */
using Sitana.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.Charts
{
    internal class CandlesSticksView : BigElementsView<Candle>
    {
        internal CandlesSticksView(int size, List<double> mainSeries, List<double> openSeries, List<double> minSeries, List<double> maxSeries, Colors colors)
            : base(ViewType.CandleStick, size, mainSeries, openSeries, minSeries, maxSeries, colors)
        {
        }

        internal override void OnDraw(DrawSeriesViewArguments drawArgs)
        {

            // With no records on display, the element arrays may hold stale or empty data, so
            // nothing is drawn.
            if (_aggregationParams.DisplayCount > 0)
            {
                // Moves the points into screen space once per rebuild, before any vertex is
                // pushed.
                UpdateIfMust(drawArgs.bottomLeft);
                drawArgs.batch.BeginPrimitive(PrimitiveType.TriangleList, null);

                for (int i = 0; i < _elements.Length; i++)
                {
                    // Bodies blend from the decrease text color at the close edge to the increase
                    // text color at the open edge.
                    _elements[i].DrawRectangle(drawArgs.batch, _colors.DecreaseTextColor.Value, _colors.IncreaseTextColor.Value);
                }

                // Flush is called so the triangle vertices are sent before the batch switches to
                // lines.
                drawArgs.batch.Flush();
                drawArgs.batch.BeginPrimitive(PrimitiveType.LineList, null);

                for (int i = 0; i < _elements.Length; i++)
                {
                    // The line list is left open, for the caller to flush.
                    _elements[i].DrawLines(drawArgs.batch, _colors.MainColor.Value);
                }
            }
        }
    }
}

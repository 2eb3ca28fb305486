/*
 * Draws the series as Tree elements kept by BigElementsView, each of which draws its own lines.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Welralin.CommonUi.Charts;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;

namespace Welralin.CommonUi.Charts
{
    internal class TreesView : BigElementsView<Tree>
    {
        internal TreesView(int size, List<double> mainSeries, List<double> openSeries, List<double> minSeries, List<double> maxSeries, SeriesView.Colors colors) : base(SeriesView.ViewType.Tree, size, mainSeries, openSeries, minSeries, maxSeries, colors)
        {
        }

        internal override void OnDraw(SeriesView.DrawSeriesViewArguments drawArgs)
        {
            if (_aggregationParams.DisplayCount > 0)
            {
                // UpdateIfMust runs with the current bottom-left corner before any element draws.
                // Each element then gets DecreaseTextColor and IncreaseTextColor and pushes into
                // one shared line list.
                UpdateIfMust(drawArgs.bottomLeft);
                drawArgs.batch.BeginPrimitive(PrimitiveType.LineList);
                for (int i = 0; i < _elements.Length; i++)
                {
                    _elements[i].DrawLines(drawArgs.batch, _colors.DecreaseTextColor.Value, _colors.IncreaseTextColor.Value);
                }
            }
        }
    }
}

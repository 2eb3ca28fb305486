/*
 * Shared point operations for the chart elements. NormalizeCoorY rescales a chart value, and
 * NormalizePoints applies it to every Y in an array. UpdatePointsBeforePainting turns chart
 * coordinates into screen coordinates, and DrawLines pushes points to a batch. The array methods
 * change the points in place and do nothing for null arrays.
 */
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Core;

namespace Welralin.CommonUi.Charts
{
    internal static class GraphicsHelper
    {
        internal static float NormalizeCoorY(float coordynateY, float minVal, float factor, float add)
        {
            // Linear rescale; for example y 105 with min 100, factor 2 and add 10 gives 20.
            return (coordynateY - minVal) * factor + add;
        }

        internal static void NormalizePoints(Vector2[] points, float minVal, float factor, float add)
        {
            if (points != null)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    Vector2 point = points[i];
                    points[i] = new Vector2(point.X, NormalizeCoorY(point.Y, minVal, factor, add));
                }
            }
        }

        /// <summary>
        /// X is offset from the left, and Y is flipped because screen Y grows downward. With
        /// bottomLeft (50,400), the point (3,120) becomes (53,280).
        /// </summary>
        internal static void UpdatePointsBeforePainting(Vector2[] points, Vector2 bottomLeft)
        {
            if (points != null)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    Vector2 point = points[i];
                    points[i] = new Vector2(bottomLeft.X + point.X, bottomLeft.Y - point.Y);
                }
            }
        }

        internal static void DrawLines(AdvancedDrawBatch advancedDrawBatch, Color color, Vector2[] lines)
        {
            if (lines != null)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    // In line-list mode, consecutive points pair up into segments.
                    advancedDrawBatch.PushVertex(lines[i], color);
                }
            }
        }
    }
}

/*
 * A column shows a bucket as a filled bar from low to high, with a horizontal tick across it at
 * the open value. SetCoordinates builds the points in chart space, Normalize rescales Y, and
 * UpdateBeforePainting moves them into screen space once. The two draw methods then push the
 * vertices into a batch already set to triangles or lines.
 */
using Sitana.Framework.Graphics;
using Sitana.Framework.Cs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Storage;

namespace Welralin.CommonUi.Charts
{
    internal struct Column: IBigGraphicsElement
    {
        /// <summary>
        /// Six vertices forming two triangles: low-left, low-right, high-left, then high-left,
        /// low-right, high-right. The right edge is position + x + 1, so position 7 with x 3 spans
        /// from 4 to 11.
        /// </summary>
        private Vector2[] _rectangle;
        /// <summary>
        /// A segment across the full bar width at the open value.
        /// </summary>
        private Vector2[] _openLine;

        #region IBigGraphicsElement implementation

        public void SetCoordinates(Ohlc elementOhlc, int position, int x)
        {
            float open = elementOhlc.Open;
            float high = elementOhlc.High;
            float low = elementOhlc.Low;
            float close = elementOhlc.Close;

            _rectangle = new Vector2[]
            {
                new Vector2(position - x, low),
                new Vector2(position + x + 1, low),
                new Vector2(position - x, high),
                new Vector2(position - x, high),
                new Vector2(position + x + 1, low),
                new Vector2(position + x + 1, high)
            };

            _openLine = new Vector2[]
            {
                new Vector2(position - x, open),
                new Vector2(position + x + 1, open)
            };
        }

        /// <summary>
        /// Changes the arrays in place, so it runs once after each SetCoordinates and Normalize.
        /// </summary>
        public void UpdateBeforePainting(Vector2 bottomLeft)
        {
            GraphicsHelper.UpdatePointsBeforePainting(_rectangle, bottomLeft);
            GraphicsHelper.UpdatePointsBeforePainting(_openLine, bottomLeft);
        }

        public void Normalize(float minVal, float mainUnit, float add)
        {
            GraphicsHelper.NormalizePoints(_rectangle, minVal, mainUnit, add);
            GraphicsHelper.NormalizePoints(_openLine, minVal, mainUnit, add);
        }

        public void Clear()
        {
            _rectangle = null;
            _openLine = null;
        }

        #endregion

        /// <summary>
        /// Low-edge vertices get color1 and high-edge vertices get color2, which blends the bar
        /// vertically.
        /// </summary>
        internal void DrawRectangle(AdvancedDrawBatch advancedDrawBatch, Color color1, Color color2)
        {
            if (_rectangle != null)
            {
                advancedDrawBatch.PushVertex(_rectangle[0], color1);
                advancedDrawBatch.PushVertex(_rectangle[1], color1);
                advancedDrawBatch.PushVertex(_rectangle[2], color2);

                advancedDrawBatch.PushVertex(_rectangle[3], color2);
                advancedDrawBatch.PushVertex(_rectangle[4], color1);
                advancedDrawBatch.PushVertex(_rectangle[5], color2);
            }
        }

        /// <summary>
        /// The open tick blends from color1 on its left end to color2 on its right end.
        /// </summary>
        internal void DrawLines(AdvancedDrawBatch advancedDrawBatch, Color color1, Color color2)
        {
            if (_openLine != null)
            {
                advancedDrawBatch.PushVertex(_openLine[0], color1);
                advancedDrawBatch.PushVertex(_openLine[1], color2);
            }
        }

    }




}

/*
 * A candlestick is stored as two triangles for the body between open and close, plus two line
 * segments for the wicks to low and high. SetCoordinates builds these points in chart space from a
 * bucket's OHLC values and its bucket position. Normalize then rescales their Y values.
 * UpdateBeforePainting shifts them into screen space. Last, DrawRectangle and DrawLines push them
 * to a batch that the caller has already opened with the matching primitive type.
 */
using Sitana.Framework.Graphics;
using Sitana.Framework.Cs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Welralin.CommonUi.Charts
{
    internal struct Candle: IBigGraphicsElement
    {
        /// <summary>
        /// Six vertices forming two triangles that cover the body. The first triangle is
        /// close-left, close-right, open-left; the second is open-left, close-right, open-right.
        /// With position 7 and x 3, the body spans from 4 to 11 horizontally.
        /// </summary>
        private Vector2[] _rectangle;
        /// <summary>
        /// A two-point segment from the upper end of the body up to high.
        /// </summary>
        private Vector2[] _topLine;
        /// <summary>
        /// A two-point segment from the lower end of the body down to low.
        /// </summary>
        private Vector2[] _bottomLine;

        #region IBigGraphicsElement implementation

        public void SetCoordinates(Ohlc elementOhlc, int position, int x)
        {
            float open = elementOhlc.Open;
            float high = elementOhlc.High;
            float low = elementOhlc.Low;
            float close = elementOhlc.Close;

            _rectangle = new Vector2[]
            {
                new Vector2(position - x, close),
                new Vector2(position + x + 1, close),
                new Vector2(position - x, open),
                new Vector2(position - x, open),
                new Vector2(position + x + 1, close),
                new Vector2(position + x + 1, open)
            };

            _bottomLine = null;
            _topLine = null;

            // The wicks start from whichever of open and close is lower or higher. When open is
            // below close, the bottom wick leaves from open and the top wick from close; otherwise
            // the two are swapped.
            if (open < close)
            {
                _bottomLine = new Vector2[]
                {
                    new Vector2(position, open),
                    new Vector2(position, low)
                };

                _topLine = new Vector2[]
                {
                    new Vector2(position, close),
                    new Vector2(position, high)
                };
            }
            else
            {
                _bottomLine = new Vector2[]
                {
                    new Vector2(position, close),
                    new Vector2(position, low)
                };

                _topLine = new Vector2[]
                {
                    new Vector2(position, open),
                    new Vector2(position, high)
                };
            }
        }

        /// <summary>
        /// Changes the arrays in place, so it has to run exactly once after each SetCoordinates and
        /// Normalize.
        /// </summary>
        public void UpdateBeforePainting(Vector2 bottomLeft)
        {
            GraphicsHelper.UpdatePointsBeforePainting(_rectangle, bottomLeft);
            GraphicsHelper.UpdatePointsBeforePainting(_bottomLine, bottomLeft);
            GraphicsHelper.UpdatePointsBeforePainting(_topLine, bottomLeft);
        }

        public void Normalize(float minVal, float mainUnit, float add)
        {
            GraphicsHelper.NormalizePoints(_rectangle, minVal, mainUnit, add);
            GraphicsHelper.NormalizePoints(_bottomLine, minVal, mainUnit, add);
            GraphicsHelper.NormalizePoints(_topLine, minVal, mainUnit, add);
        }

        public void Clear()
        {
            _rectangle = null;
            _bottomLine = null;
            _topLine = null;
        }

        #endregion

        /// <summary>
        /// The three vertices on the close edge get color1 and the three on the open edge get
        /// color2, which blends the body from close to open. The batch must already be in
        /// triangle-list mode.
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
        /// Pushes each wick as a pair of vertices for a line list. Elements that were cleared or
        /// never set are skipped.
        /// </summary>
        internal void DrawLines(AdvancedDrawBatch advancedDrawBatch, Color color)
        {
            if (_bottomLine != null)
            {
                advancedDrawBatch.PushVertex(_bottomLine[0], color);
                advancedDrawBatch.PushVertex(_bottomLine[1], color);
            }
            if (_topLine != null)
            {
                advancedDrawBatch.PushVertex(_topLine[0], color);
                advancedDrawBatch.PushVertex(_topLine[1], color);
            }
        }

    }

}

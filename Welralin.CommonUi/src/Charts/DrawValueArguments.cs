/*
 * Holds the drawing context and text state for one value label at the right edge of a chart area
 * and computes the rectangle where it goes. After construction, UpdateTextAndColors sets the text,
 * its vertical value position and its colors, and measures the text. CalculatePositionRectangle
 * then centers a margin-padded box on that value and keeps it inside the plot. The same file also
 * turns interval values into localized long or short labels.
 */
using System;
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Core;
using System.Text;

namespace Welralin.CommonUi.Charts
{
    internal struct DrawValueArguments
    {
        public AdvancedDrawBatch Batch { get { return _batch; } }
        public float Scale { get { return _axisFont.Scale; } }
        public UniversalFont Font { get { return _axisFont.Font; } }

        /// <summary>
        /// Positions below are in screen space, where Y grows downward from _bottomLeft.
        /// </summary>
        StringBuilder _valueText;
        /// <summary>
        /// Distance of the value above the bottom of the area.
        /// </summary>
        float _valuePosition;
        AdvancedDrawBatch _batch;
        Vector2 _bottomLeft;
        UiFont _axisFont;
        int _labelMargin;
        float _timeAxisHeight;
        Vector2 _areaSize;
        Vector2 _textSize;
        Color _textBackgroundColor;
        Color _textColor;
        Color _textFrameColor;

        public StringBuilder Text { get { return _valueText; } }
        public Color TextBackgroundColor { get { return _textBackgroundColor; } }
        public Color TextColor { get { return _textColor; } }
        public Color TextFrameColor { get { return _textFrameColor; } }

        public DrawValueArguments(AdvancedDrawBatch batch, Vector2 bottomLeft, UiFont axisFont, int labelMargin,
            float timeAxisHeight, Vector2 areaSize)
        {
            _batch = batch;
            _bottomLeft = bottomLeft;
            _axisFont = axisFont;
            _labelMargin = labelMargin;
            _timeAxisHeight = timeAxisHeight;
            _areaSize = areaSize;

            _valueText = null;
            _valuePosition = 0;
            _textSize = new Vector2(0f);
           // A struct constructor must assign every field, so the text-related ones start empty
           // until UpdateTextAndColors runs.
           _textFrameColor = _textBackgroundColor = _textColor = new Color();
        }

        public void UpdateTextAndColors(StringBuilder valueText, float valuePosition, ColorWrapper textColor, ColorWrapper textBackgroundColor, ColorWrapper textFrameColor)
        {
            _valueText = valueText;
            _valuePosition = valuePosition;
            // Measured at once, so later changes to the builder do not change the stored size.
            _textSize = _axisFont.Font.MeasureString(_valueText);


            // The colors are read from their wrappers now, so later changes to the wrappers are
            // not picked up.
            _textColor = textColor.Value;
            _textBackgroundColor = textBackgroundColor.Value;
            _textFrameColor = textFrameColor.Value;
        }

        public Rectangle CalculatePositionRectangle()
        {
            float scale = Scale;
            float textHeigth = _textSize.Y * scale;

            // The lowest center allowed keeps half the text above the time axis; the highest keeps
            // half below the top of the area.
            float bottom = _bottomLeft.Y - _timeAxisHeight - textHeigth / 2.0f;

            float top = _bottomLeft.Y - _areaSize.Y + textHeigth / 2.0f;

            float vy = _bottomLeft.Y - _valuePosition;

            vy = Math.Max(top, Math.Min(bottom, vy));

            Vector2 rightPosition = new Vector2(_bottomLeft.X + _areaSize.X, vy);

            // The text size is scaled, with a margin on each side plus 1, then truncated.
            Vector2 rectSize = new Vector2((int)(_textSize.X * scale + _labelMargin * 2 + 1.0f), (int)(_textSize.Y * scale + _labelMargin * 2 + 1.0f));

            // Makes odd sizes even so the box can be centered on a whole pixel: 45 becomes 46, and
            // 46 stays 46.
            rectSize.X += rectSize.X % 2.0f;
            rectSize.Y += rectSize.Y % 2.0f;


            // The right edge ends _labelMargin past the area's right side, and the box is centered
            // vertically on vy.
            Rectangle rect = new Rectangle((int)rightPosition.X - (int)rectSize.X + _labelMargin, (int)rightPosition.Y - (int)(rectSize.Y / 2.0f),
                (int)rectSize.X, (int)rectSize.Y);

            // Pushes the box up if it runs below the time axis.
            int delta = (int)(rect.Y + rect.Height - (_bottomLeft.Y - _timeAxisHeight));

            if (delta > 0)
            {
                rect.Y -= delta;
            }

            // This check runs after the one above, so for a box taller than the space the top
            // limit wins.
            delta = (int)((_bottomLeft.Y  - _timeAxisHeight - _areaSize.Y) - rect.Y);

            if (delta > 0)
            {
                rect.Y += delta;
            }

            return rect;
        }
    }

    internal class IntervalDescription
    {
        /// <summary>
        /// Unmatched intervals throw ArgumentException with a localized message.
        /// </summary>
        public static string GetLongDescription(ElteVex.Containers.IntervalData intervalData)
        {
            StringsManager sm = (StringsManager)AppDictionary.Instance;


            if (intervalData == RSQLClient.IntervalHelper.IntervalTick)
            {
                return sm[":Tick"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval1M)
            {
                return sm[":Min"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval5M)
            {
                // Multi-minute intervals put the number before a shared localized unit.
                return "5 " + sm[":Mmin"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval10M)
            {
                return "10 " + sm[":Mmin"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval15M)
            {
                return "15 " + sm[":Mmin"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval20M)
            {
                return "20 " + sm[":Mmin"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval30M)
            {
                return "30 " + sm[":Mmin"];
            }
            if (intervalData == RSQLClient.IntervalHelper.IntervalHour)
            {
                return sm[":Godz"];
            }
            if (intervalData == RSQLClient.IntervalHelper.IntervalDay)
            {
                return sm[":Dayly"];
            }
            if (intervalData == RSQLClient.IntervalHelper.IntervalWeek)
            {
                return sm[":Weekly"];
            }
            throw new ArgumentException(sm[":UnknownIntervalType"]);
        }

        public static string GetShortDescription(ElteVex.Containers.IntervalData intervalData)
        {
            StringsManager sm = (StringsManager)AppDictionary.Instance;


            if (intervalData == RSQLClient.IntervalHelper.IntervalTick)
            {
                return sm[":ShortTick"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval1M)
            {
                return sm[":1M"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval5M)
            {
                return sm[":5M"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval10M)
            {
                return sm[":10M"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval15M)
            {
                return sm[":15M"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval20M)
            {
                return sm[":20M"];
            }
            if (intervalData == RSQLClient.IntervalHelper.Interval30M)
            {
                return sm[":30M"];
            }
            if (intervalData == RSQLClient.IntervalHelper.IntervalHour)
            {
                return sm[":1G"];
            }
            if (intervalData == RSQLClient.IntervalHelper.IntervalDay)
            {
                return sm[":Day"];
            }
            if (intervalData == RSQLClient.IntervalHelper.IntervalWeek)
            {
                return sm[":Week"];
            }
            throw new ArgumentException(sm[":UnknownIntervalType"]);
        }
    }
}

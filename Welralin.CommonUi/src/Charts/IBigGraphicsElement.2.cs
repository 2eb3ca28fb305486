/*
 * Contract for a chart element that is cleared, positioned from one OHLC bar, scaled into a value
 * range and updated before painting.
 */
using Microsoft.Xna.Framework;

namespace Welralin.CommonUi.Charts
{
    interface IBigGraphicsElement
    {
        void Clear();
        void SetCoordinates(Ohlc ohlc, int ohlcIndex, int halfWidthElement);
        void UpdateBeforePainting(Vector2 bottomLeft);
        void Normalize(float minVal, float factor, float add);
    }
}

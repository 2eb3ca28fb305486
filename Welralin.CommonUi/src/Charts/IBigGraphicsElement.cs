/*
 * The set of operations BigElementsView runs on every drawable element: build points, rescale
 * them, move them to the screen, and clear them.
 */
using Sitana.Framework.Graphics;
using Microsoft.Xna.Framework;
using Sitana.Framework.Storage;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.Charts
{
    internal interface IBigGraphicsElement
    {
        void SetCoordinates(Ohlc elementOhlc, int position, int x);
        void UpdateBeforePainting(Vector2 bottomLeft);
        void Normalize(float minVal, float mainUnit, float add);
        void Clear();
    }
}

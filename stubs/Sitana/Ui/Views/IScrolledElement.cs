// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
using Microsoft.Xna.Framework;
using Sitana.Framework.Input.TouchPad;

namespace Sitana.Framework.Ui.Interfaces
{
    public interface IScrolledElement
    {
        Rectangle ScreenBounds { get; }
        int MaxScrollX { get; }
        int MaxScrollY { get; }
        ScrollingService ScrollingService { get; }
    }
}

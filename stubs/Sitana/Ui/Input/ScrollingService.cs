// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Interfaces;

namespace Sitana.Framework.Input.TouchPad
{
    public class ScrollingService
    {
        public enum ExceedRule { Allow, Forbid }

        public static Length MaxScrollExceed;

        public ScrollingService(IScrolledElement element, ExceedRule rule, Length exceed) { }

        public float ScrollPositionX { get; set; }
        public float ScrollPositionY { get; set; }
        // A speed set by the app (e.g. while an arrow button is held); nothing moves headless.
        public double ScrollSpeedX { get; set; }

        public void Remove() { }
    }
}

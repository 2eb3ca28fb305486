// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
using Sitana.Framework.Ui.Interfaces;

namespace Sitana.Framework.Input.TouchPad
{
    public class Scroller
    {
        public enum Mode { X, Y, Both }

        public Scroller(IScrolledElement element, Mode mode, ScrollingService service) { }

        public void OnGesture(Gesture gesture) { }
        public void OnViewHidden() { }
    }
}

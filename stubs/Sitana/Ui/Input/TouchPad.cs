// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
using Sitana.Framework.Cs;

namespace Sitana.Framework.Input.TouchPad
{
    public class TouchPad
    {
        public static TouchPad Instance => Singleton<TouchPad>.Instance;

        public int HoldStartTimeInMs { get; set; }
        public int HoldTimeInMs { get; set; }
        public int MinDragSize { get; set; }
        public int DoubleTapSize { get; set; }

        public event TouchDownDelegate TouchDown;
        public event TouchDownDelegate Tap;

        public void LockListener(int pointerId, object listener) { }
    }
}

// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
using Microsoft.Xna.Framework;

namespace Sitana.Framework.Input.TouchPad
{
    public class Gesture
    {
        public GestureType GestureType;
        public Vector2 Position;
        public Vector2 Origin;
        public Vector2 Offset;
        public int TouchId;
        public bool Handled;
        public object PointerCapturedBy;
        internal bool Skipped;

        public Gesture(GestureType type, Vector2 position)
        {
            GestureType = type;
            Position = Origin = position;
        }

        public void SetHandled() => Handled = true;
        public void Skip() => Skipped = true;
        public void CapturePointer(object listener) => PointerCapturedBy = listener;
        public void ResetState() { Handled = false; Skipped = false; PointerCapturedBy = null; }
    }
}

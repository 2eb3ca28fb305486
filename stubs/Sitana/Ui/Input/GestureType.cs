// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
using System;

namespace Sitana.Framework.Input.TouchPad
{
    [Flags]
    public enum GestureType
    {
        None = 0,
        Down = 1 << 0, Up = 1 << 1, Move = 1 << 2, Tap = 1 << 3,
        DoubleTap = 1 << 4, DoublTap = DoubleTap,
        Hold = 1 << 5, HoldStart = 1 << 6, HoldCancel = 1 << 7,
        DragBegin = 1 << 8, DragComplete = 1 << 9, DRAG_COMPLETE = DragComplete,
        HorizontalDrag = 1 << 10, HORIZONTAL_DRAG = HorizontalDrag, VerticalDrag = 1 << 11, FreeDrag = 1 << 12,
        TouchDown = 1 << 13, TouchUp = 1 << 14, CapturedByOther = 1 << 15, MultifingerPan = 1 << 16,
        Push = 1 << 17, ReleasePointer = 1 << 18, SlideRelease = 1 << 19,
        REGULAR_TOUCH = 1 << 20, TOUCH_LOST = 1 << 21,
    }
}

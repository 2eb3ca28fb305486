// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Interfaces;

namespace Sitana.Framework.Input
{
    public enum TextInputType { Normal, Number, NumberUnsigned, Email, Phone, Password }
}

namespace Sitana.Framework.Input.Interfaces
{
    public interface IBackable
    {
        bool OnBack();
    }

    public interface IFocusable
    {
        void Unfocus();
        int Bottom { get; }
        void OnKey(Keys key);
        void OnCharacter(char character);
        void SetText(string text);
    }
}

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

    public delegate void TouchDownDelegate(int id, Vector2 position);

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

    public class ScrollingService
    {
        public enum ExceedRule { Allow, Forbid }

        public static Length MaxScrollExceed;

        public ScrollingService(IScrolledElement element, ExceedRule rule, Length exceed) { }

        public float ScrollPositionX { get; set; }
        public float ScrollPositionY { get; set; }

        public void Remove() { }
    }

    public class Scroller
    {
        public enum Mode { X, Y, Both }

        public Scroller(IScrolledElement element, Mode mode, ScrollingService service) { }

        public void OnGesture(Gesture gesture) { }
        public void OnViewHidden() { }
    }
}

namespace Sitana.Framework.Misc
{
    /// <summary>The back key: asks the registered IBackables, the last added first, until one handles it.</summary>
    public class ExtendedKeyboardManager
    {
        readonly List<IBackable> _backables = new List<IBackable>();

        public static ExtendedKeyboardManager Instance => Singleton<ExtendedKeyboardManager>.Instance;

        public void Add(IBackable backable)
        {
            lock (_backables) { _backables.Remove(backable); _backables.Add(backable); }
        }

        public void Remove(IBackable backable) { lock (_backables) _backables.Remove(backable); }

        public bool OnBackPressed()
        {
            IBackable[] backables;
            lock (_backables) backables = _backables.ToArray();
            return backables.Reverse().Any(b => b.OnBack());
        }
    }

    public interface ICacheClient
    {
        void ImageUpdated();
    }

    /// <summary>Nothing is downloaded headless: every client gets NoImage.</summary>
    public class RemoteImageCache
    {
        public Texture2D NoImage { get; set; }

        public Texture2D RegisterClient(Uri uri, ICacheClient client) => NoImage;

        public void RemoveClient(ICacheClient client) { }
    }
}

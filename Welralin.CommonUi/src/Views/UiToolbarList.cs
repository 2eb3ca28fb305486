/*
 * A list box that slides out to a small or full width, can be dragged horizontally between the
 * two, and draws a triangular arrow outside its left edge. Update moves _currentWidth toward a
 * target width chosen by the shared Shown value and the expanded flag, and ComputeSize reports
 * that width, so each RecalcLayout resizes the view. OnGesture follows horizontal drags from the
 * touch recorded in OnTouchDown and sets the width directly. When the drag completes, its last
 * direction becomes the new expanded state on the next Update. A touch that starts outside the
 * list sets Shown to false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Tasks;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
using System;
using System.Linq;

namespace Welralin.CommonUi.Views
{
    /// <summary>
    /// Toolbar list which can be expanded, collapsed and hidden
    /// </summary>
    public class UiToolbarList : UiListBox
    {
        #region loading / saving
        /// <summary>
        /// Parse control definition
        /// </summary>
        /// <param name="node">Definition node</param>
        /// <param name="file">Definition file</param>
        public new static void Parse(XNode node, DefinitionFile file)
        {
            UiListBox.Parse(node, file);
            DefinitionParser parser = new DefinitionParser(node);

            file["SmallSize"] = parser.ParseLength("SmallSize");
            file["SlideSpeed"] = parser.ParseInt("SlideSpeed");
            file["Shown"] = parser.ParseBoolean("Shown");
            file["Expanded"] = parser.ParseBoolean("Expanded");
            file["ArrowPosition"] = parser.ParseInt("ArrowPosition");
            file["ArrowWidth"] = parser.ParseLength("ArrowWidth");
            file["ArrowHeight"] = parser.ParseLength("ArrowHeight");
        }
        #endregion
        #region UiView overrides
        /// <summary>
        /// Add to visual tree
        /// </summary>
        protected override void OnAdded()
        {
            base.OnAdded();
            // These gestures are enabled so that OnGesture receives horizontal drags, their
            // completion and plain touches.
            EnabledGestures |= GestureType.DRAG_COMPLETE | GestureType.REGULAR_TOUCH | GestureType.HORIZONTAL_DRAG;
            // The global touch-down event records which touch starts inside the list and hides the
            // list when a touch starts elsewhere.
            TouchPad.Instance.TouchDown += OnTouchDown;
        }
        /// <summary>
        /// Remove from visual tree
        /// </summary>
        protected override void OnRemoved()
        {
            base.OnRemoved();
            // The global handler is removed so a detached list no longer reacts to touches.
            TouchPad.Instance.TouchDown -= OnTouchDown;
        }
        /// <summary>
        /// Load view from definition
        /// </summary>
        /// <param name="controller">Owner class instance</param>
        /// <param name="binding">Class that has fields assigned with DefinitionValueBindingAttribute</param>
        /// <param name="definition">View definition</param>
        /// <returns>True if loaded ok</returns>
        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            DefinitionFileWithStyle style = new DefinitionFileWithStyle(definition, typeof(UiToolbarList));

            // SmallSize is computed against the full defined width in both Update and OnGesture.
            _smallSize = DefinitionResolver.Get(
                Controller, Binding, style["SmallSize"], Length.Default);
            // SlideSpeed is multiplied by UiUnit.Unit in Update to give pixels per second. The
            // default is 100.
            _slideSpeed = DefinitionResolver.Get(
                Controller, Binding, style["SlideSpeed"], 100);
            _shown = DefinitionResolver.GetShared(
                Controller, Binding, style["Shown"], false);

            // ArrowPosition is shared, so a binding can move the arrow at run time. Draw uses it
            // directly as a screen y coordinate.
            _arrowPosition = DefinitionResolver.GetShared(
                Controller, Binding, style["ArrowPosition"], Int32.MaxValue);
            _arrowWidth = DefinitionResolver.Get(
                Controller, Binding, style["ArrowWidth"], Length.Zero);
            _arrowHeight = DefinitionResolver.Get(
                Controller, Binding, style["ArrowHeight"], Length.Zero);

            // The list starts invisible with zero width and only slides out once the shared Shown
            // value becomes true.
            Visible = false;
            DisplayVisibility = 0;
            _showSpeed = 10000;
            _hideSpeed = 10000;

            return true;
        }
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="time">Time since last update</param>
        protected override void Update(float time)
        {
            base.Update(time);

            // A finished drag's direction is applied one update after DRAG_COMPLETE. _expanded is
            // static, so every toolbar list shares the result.
            if (_processDrag)
            {
                _expanded = _expand;
                _processDrag = false;
            }

            // While a drag is in progress, OnGesture sets the width, so sliding is suspended.
            if (!_dragging)
            {
                int defaultWidth = PositionParameters.Width.Compute(0);
                int smallWidth = _smallSize.Compute(defaultWidth);

                Boolean shown = _shown.Value;

                int widthToSet;

                // Example: with a full width of 300 and a small width of 60, the target is 300
                // when expanded and shown, 60 when collapsed and shown, and 0 when hidden.
                widthToSet = _expanded ? defaultWidth : smallWidth;
                widthToSet = shown ? widthToSet : 0;

                // slide
                if (Bounds.Width != widthToSet)
                {
                    // Example: with a unit of 1 and a speed of 100, an update of 0.016 s moves the
                    // width by (int)1.6 = 1 pixel. The Min and Max clamps then stop it exactly at
                    // the target.
                    double slideStep = UiUnit.Unit * _slideSpeed;

                    // Each slide step starts from the laid-out width, so it continues from
                    // wherever layout or a drag left off.
                    _currentWidth = Bounds.Width;

                    if (_currentWidth < widthToSet)
                    {
                        _currentWidth += (int)(time * slideStep);
                        _currentWidth = Math.Min(widthToSet, _currentWidth);
                    }
                    else
                    {
                        _currentWidth -= (int)(time * slideStep);
                        _currentWidth = Math.Max(widthToSet, _currentWidth);
                    }

                    // Layout is redone for this view only, so that ComputeSize picks up the new
                    // _currentWidth.
                    Parent.RecalcLayout(this);
                }
            }

            // Visibility is derived from the width on every update, so a list that has slid down
            // to 0 becomes invisible.
            Visible = _currentWidth > 0;
        }

        /// <summary>
        /// Compute size of the view
        /// </summary>
        /// <param name="width">Maximal parent width</param>
        /// <param name="height">Maximal parent height</param>
        /// <returns>Size vector</returns>
        public override Point ComputeSize(int width, int height)
        {
            Point size = base.ComputeSize(width, height);

            // The width comes from the slide or drag state rather than from the definition; the
            // base result supplies only the height.
            size.X = _currentWidth;

            return size;
        }
        /// <summary>
        /// Draw the view
        /// </summary>
        /// <param name="parameters">Draw parameters</param>
        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            base.Draw(ref parameters);
            var position = _arrowPosition.Value;
            var left = ScreenBounds.Left;
            var arrowWidth = _arrowWidth.Compute(0);
            // The height is halved because the two base vertices sit that far above and below the
            // position.
            var arrowHeight = _arrowHeight.Compute(0) / 2;
            // The arrow uses the list's background color scaled by the draw opacity, so it fades
            // together with the list.
            var color = BackgroundColor * parameters.Opacity;
            var batch = parameters.DrawBatch;

            batch.BeginPrimitive(PrimitiveType.TriangleList, null);
            // The three vertices form one triangle: its tip lies ArrowWidth to the left of the
            // list, and its vertical base lies on the list's left edge.
            batch.PushVertex(new Vector2(left - arrowWidth, position), color);
            batch.PushVertex(new Vector2(left, position - arrowHeight), color);
            batch.PushVertex(new Vector2(left, position + arrowHeight), color);
        }
        /// <summary>
        /// Callback for gestures
        /// </summary>
        /// <param name="gesture">Gesture data</param>
        protected override void OnGesture(Gesture gesture)
        {
            base.OnGesture(gesture);

            // Gestures are handled only while the list has a non-zero width.
            if (Visible)
            {
                if (gesture.GestureType == GestureType.HORIZONTAL_DRAG && gesture.TouchId == _touchId)
                {
                    int defaultWidth = PositionParameters.Width.Compute(0);
                    int smallWidth = _smallSize.Compute(defaultWidth);

                    // positionX is the distance dragged since the gesture began. Dragging left
                    // makes it negative, which widens the list.
                    int positionX = (int)gesture.Position.X - (int)gesture.Origin.X;

                    // Int32.MaxValue means no drag is in progress, so the width at the start of a
                    // drag is captured only once.
                    if (_originalWidth == Int32.MaxValue)
                    {
                        _originalWidth = _currentWidth;
                    }

                    _currentWidth = _originalWidth - positionX;
                    // Example: a start width of 60 and a drag of 100 pixels to the left give 160,
                    // which is then clamped between the small and full widths.
                    _currentWidth = Math.Max(smallWidth, Math.Min(defaultWidth, _currentWidth));

                    // The sign of the latest offset decides the outcome: a leftward movement
                    // expands the list and a rightward one collapses it.
                    _expand = gesture.Offset.X < 0;
                    _dragging = true;

                    // The pointer is captured only if no other view already holds it.
                    if (gesture.PointerCapturedBy == null)
                    {
                        gesture.CapturePointer(this);
                    }

                    gesture.SetHandled();

                    Parent.RecalcLayout(this);
                }

                if (gesture.GestureType == GestureType.DRAG_COMPLETE && gesture.TouchId == _touchId)
                {
                    gesture.SetHandled();

                    // The expanded state is updated only if the touch actually dragged. The start
                    // width and touch id are then reset for the next drag.
                    _processDrag = _dragging;
                    _dragging = false;
                    _originalWidth = Int32.MaxValue;
                    _touchId = 0;
                }

                if (gesture.GestureType == GestureType.REGULAR_TOUCH)
                {
                    // Plain touches on a visible list are marked handled, even when no drag
                    // follows.
                    gesture.SetHandled();
                }
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Callback for touch event
        /// </summary>
        /// <param name="id">Touch id</param>
        /// <param name="position">Position</param>
        private void OnTouchDown(int id, Vector2 position)
        {
            // A touch that starts inside the list becomes the one whose drags are followed.
            if (ScreenBounds.Contains(position.ToPoint()))
            {
                _touchId = id;
            }
            else
            {
                // A touch anywhere outside the list hides it through the shared Shown value.
                _shown.Value = false;
            }
        }
        #endregion
        #region private fields
        /// <summary>
        /// Small width
        /// </summary>
        private Length _smallSize;
        /// <summary>
        /// Slide speed
        /// </summary>
        private int _slideSpeed;
        /// <summary>
        /// Is view shown
        /// </summary>
        private SharedValue<bool> _shown;
        /// <summary>
        /// Current width
        /// </summary>
        private int _currentWidth;
        /// <summary>
        /// Dragging
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Process drag
        /// </summary>
        private bool _processDrag;
        /// <summary>
        /// Should expand
        /// </summary>
        private bool _expand;
        /// <summary>
        /// Expanded
        /// </summary>
        private static bool _expanded = true;
        /// <summary>
        /// Touch id
        /// </summary>
        private int _touchId;
        /// <summary>
        /// Original width
        /// </summary>
        private int _originalWidth = Int32.MaxValue;
        /// <summary>
        /// Arrow witth
        /// </summary>
        private Length _arrowWidth;
        /// <summary>
        /// Arrow height
        /// </summary>
        private Length _arrowHeight;
        /// <summary>
        /// Arrow position
        /// </summary>
        private SharedValue<int> _arrowPosition;
        #endregion
    }
}

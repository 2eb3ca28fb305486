/*
 * A border view that turns pages on a horizontal swipe. When a followed touch is released after
 * dragging far enough, it calls the PrevPage or NextPage delegate from the definition. OnGesture
 * records the touch that starts inside the view and adds each horizontal drag step to _move.
 * Update decays _move back to zero once the touch ends, or once no movement has arrived for
 * ReturnTime. Draw shifts the children sideways in proportion to _move as a preview of the turn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
using System;
using System.Linq;
using Sitana.Framework.Input.TouchPad;

namespace Welralin.CommonUi.Views
{
    /// <summary>
    /// Next to view
    /// </summary>
    public class UiTurnPage : UiBorder
    {
        #region loading / save
        /// <summary>
        /// Parse definition
        /// </summary>
        /// <param name="node">Definition node</param>
        /// <param name="file">Definition file</param>
        public new static void Parse(XNode node, DefinitionFile file)
        {
            UiBorder.Parse(node, file);
            DefinitionParser parser = new DefinitionParser(node);

            // The delegates are parsed here and registered by name in Init, so that CallDelegate
            // can invoke them later.
            file["NextPage"] = parser.ParseDelegate("NextPage");
            file["PrevPage"] = parser.ParseDelegate("PrevPage");

            file["ReturnTime"] = parser.ParseInt("ReturnTime");

            file["PreviewOffset"] = parser.ParseLength("PreviewOffset");
        }

        /// <summary>
        /// Load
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

            DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiTurnPage));

            RegisterDelegate("NextPage", file["NextPage"]);
            RegisterDelegate("PrevPage", file["PrevPage"]);

            _previewOffset = DefinitionResolver.Get(
                Controller, Binding, file["PreviewOffset"], Length.Zero);
            // ReturnTime is given in milliseconds, with a default of 300, and stored in seconds.
            _returnTime = DefinitionResolver.Get(
                Controller, Binding, file["ReturnTime"], 300) / 1000.0f;

            EnabledGestures |= GestureType.DRAG_COMPLETE | GestureType.REGULAR_TOUCH | GestureType.HORIZONTAL_DRAG;

            // Gestures are processed before the children, so a swipe is seen even when it starts
            // over a child view.
            ProcessGestureBeforeChildren = true;
            return true;
        }
        #endregion
        #region UiView overrides

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="time">Time after last update</param>
        protected override void Update(float time)
        {
            base.Update(time);
            // The decay removes ten times _move per second, so _move shrinks by a proportion of
            // itself on each update.
            var speed = _move * time * (_touchId == 0 ? 10 : 10);
            var sign = Math.Sign(_move);

            if (_timeToReturn > 0)
            {
                _timeToReturn -= time;
            }

            // While a touch is held, _move starts to decay only after ReturnTime has passed with
            // no horizontal movement.
            if (_touchId == 0 || _timeToReturn <= 0)
            {
                _move -= speed;
            }

            // A sign change means a long time step carried _move past zero, so it is stopped at
            // zero instead.
            if (Math.Sign(_move) != sign)
            {
                _move = 0;
            }

            // A redraw is requested only while the offset is larger than one pixel. Below that,
            // _move snaps to zero and redrawing stops.
            if (Math.Abs(_move) > 1)
            {
                AppMain.Redraw(this);
            }
            else
            {
                _move = 0;
            }
        }

        /// <summary>
        /// Callback for gesture
        /// </summary>
        /// <param name="gesture">Gesture</param>
        protected override void OnGesture(Gesture gesture)
        {
            switch (gesture.GestureType)
            {
                case GestureType.REGULAR_TOUCH:
                    {
                        // Only the first touch that starts inside the view is followed; other
                        // touches are ignored until it ends.
                        if (ScreenBounds.Contains(gesture.Origin.ToPoint()) && _touchId == 0)
                        {
                            _touchId = gesture.TouchId;
                        }
                    }
                    break;

                case GestureType.HORIZONTAL_DRAG:
                    {
                        if (_touchId == gesture.TouchId)
                        {
                            gesture.CapturePointer(this);

                            // _move accumulates the drag: it grows positive when dragging right
                            // and negative when dragging left.
                            _move += gesture.Offset.X;

                            if(gesture.Offset.X != 0)
                            {
                                // Each real movement restarts the return timer, which keeps the
                                // preview in place while the finger is still moving.
                                _timeToReturn = _returnTime;
                            }

                        }
                    }
                    break;

                case GestureType.DRAG_COMPLETE:
                    {
                        if(_touchId == gesture.TouchId)
                        {
                            _touchId = 0;

                            // Example: a 400-pixel wide view needs more than 400/20 = 20 pixels of
                            // accumulated movement. A rightward swipe then calls PrevPage and a
                            // leftward one calls NextPage.
                            if (Math.Abs(_move) > Bounds.Width / 20)
                            {
                                if (_move > 0)
                                {
                                    CallDelegate("PrevPage");
                                }
                                else
                                {
                                    CallDelegate("NextPage");
                                }
                            }
                        }
                    }
                    break;

                case GestureType.TOUCH_LOST:
                    {
                        if(_touchId == gesture.TouchId)
                        {
                            // A lost touch ends tracking without turning a page, and _move then
                            // decays on later updates.
                            _touchId = 0;
                        }
                    }
                    break;
            }
        }     

        /// <summary>
        /// Draw the view
        /// </summary>
        /// <param name="parameters">Draw parameters</param>
        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            // Example: with PreviewOffset computed as 40 on a 400-wide view, max is 40. A _move of
            // 20 shifts the children by 40*0.5 = 20 pixels, and any _move beyond ±40 gives the
            // full ±40.
            var x = _previewOffset.Compute(Bounds.Width);
            // Math.Max keeps the divisor at 1 or more for views narrower than 10 pixels.
            var max = Math.Max(1, Bounds.Width / 10);
            x = (int)(Math.Min(1, Math.Abs(_move / max)) * Math.Sign(_move) * x);

            if (x != 0)
            {
                var transform = Matrix.CreateTranslation(x, 0, 0);
                // The content is clipped to the view so the shifted children stay inside it. After
                // drawing, the clip and the transform are popped in reverse order.
                parameters.DrawBatch.PushClip(ScreenBounds);
                parameters.DrawBatch.PushTransform(transform);
            }

            base.Draw(ref parameters);

            if (x != 0)
            {
                parameters.DrawBatch.PopTransform();
                parameters.DrawBatch.PopClip();
            }
        }
        #endregion
        #region private members
        /// <summary>
        /// Touch id
        /// </summary>
        private int _touchId;
        /// <summary>
        /// Move
        /// </summary>
        private float _move;
        /// <summary>
        /// Preview offset
        /// </summary>
        private Length _previewOffset;
        /// <summary>
        /// Return time
        /// </summary>
        private float _returnTime;
        /// <summary>
        /// Time to retur
        /// </summary>
        private float _timeToReturn;
        #endregion
    }
}

/*
 * A single notification row that the user can slide sideways between an expanded position at
 * offset 0 and a collapsed one showing only the collapsed width. Pulling it far and fast enough to
 * the left raises RemoveAll, and dragging it vertically lets the parent reorder it. Parse stores
 * the markup attributes and optional transition-effect children, and Init resolves them into
 * fields. OnGesture feeds finger movement into the offsets, the Dragged state and the shared
 * expanded flag, and Update animates the offsets back toward their targets. Draw applies the drag
 * or remove effect, while the parent UiNotificationsView reads OffsetX/OffsetY to place the row.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Graphics;
using Sitana.Framework.Graphics.Sprites;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Preferences;
using Sitana.Framework.Ui.Themes;
using Sitana.Framework.Ui.Tools;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.ThirdParty.HaynieResearch;
using Sitana.Framework.Xml;


namespace Welralin.FenveTec.Views
{
    /// <summary>
    /// Single notification type view.
    /// </summary>
    public class UiNotificationClassView : UiBorder
    {
        /// <summary>
        /// Update <see cref="DefinitionFile"/> with parameters from node.
        /// </summary>
        /// <param name="node">Node with parameters.</param>
        /// <param name="file">Definition to update.</param>
        public new static void Parse(XNode node, DefinitionFile file)
        {
            // The base border attributes go into the same definition first; the keys added below
            // are read back by Init under the same names.
            UiBorder.Parse(node, file);

            DefinitionParser parser = new DefinitionParser(node);

            file["Expanded"] = parser.ParseBoolean("Expanded");
            file["Dragged"] = parser.ParseDelegate("Dragged");
            file["RemoveAll"] = parser.ParseDelegate("RemoveAll");
            
            file["ExpandSpeed"] = parser.ParseLength("ExpandSpeed");
            file["RemoveDistance"] = parser.ParseLength("RemoveDistance");
            file["ReturnSpeed"] = parser.ParseLength("ReturnSpeed");
            file["CollapsedWidth"] = parser.ParseLength("CollapsedWidth");
            file["GlueWidth"] = parser.ParseLength("GlueWidth");

            file["Clicked"] = parser.ParseDelegate("Clicked");
            file["DragAnimationTime"] = parser.ParseInt("DragAnimationTime");

            foreach (XNode child in node.Nodes)
            {
                if (child.Tag == "UiNotificationClassView.DragTransitionEffect")
                {
                    // In check mode the error is only logged and parsing goes on; otherwise the
                    // definition load fails with an exception.
                    if (child.Nodes.Count != 1)
                    {
                        string error = node.NodeError("UiNotificationClassView.DragTransitionEffect must have exactly 1 child.");

                        if (DefinitionParser.EnableCheckMode)
                        {
                            ConsoleEx.WriteLine(error);
                        }
                        else
                        {
                            throw new Exception(error);
                        }
                    }
                    file["DragTransitionEffect"] = DefinitionFile.LoadFile(child.Nodes[0]);
                }

                // Same one-child rule as the drag effect; this child supplies the effect Draw uses
                // while the row is pulled left.
                if (child.Tag == "UiNotificationClassView.RemoveTransitionEffect")
                {
                    if (child.Nodes.Count != 1)
                    {
                        string error = node.NodeError("UiNotificationClassView.DragTransitionEffect must have exactly 1 child.");

                        if (DefinitionParser.EnableCheckMode)
                        {
                            ConsoleEx.WriteLine(error);
                        }
                        else
                        {
                            throw new Exception(error);
                        }
                    }

                    file["RemoveTransitionEffect"] = DefinitionFile.LoadFile(child.Nodes[0]);

                }


            }
        }

        /// <summary>
        /// Set from Parent in OnAdded; rows use it to ask the container to lay out bounds again
        /// after their offsets change.
        /// </summary>
        protected UiNotificationsView NotificationsView { get; private set; }

        /// <summary>
        /// Shared expanded flag: true makes Update aim for offset 0, false aims for Bounds.Width
        /// minus the collapsed width.
        /// </summary>
        private SharedValue<bool> _expanded;

        private bool _dragged;
        internal bool Dragged
        {
            get => _dragged;
            private set
            {
                // The Dragged delegate fires only on a real change, and the change also clears the
                // vertical direction the parent uses to decide swaps.
                if (_dragged != value)
                {
                    CallDelegate("Dragged", new InvokeParam("dragged", value));
                    LastOffsetYSign = 0;
                }

                _dragged = value;

                // The release logic runs on every assignment of false, even when the row was
                // already not dragged.
                if (!_dragged)
                {
                    if (OffsetX >= 0)
                    {
                        // _expandCollapseSpeed averages horizontal deltas, so above 3 units means
                        // a flick to the right, which collapses; below -3 is a flick left, which
                        // expands; slower releases keep the state the drag left.
                        if (_expandCollapseSpeed > 3 * UiUnit.Unit)
                        {
                            _expanded.Value = false;
                        }
                        else if (_expandCollapseSpeed < -3 * UiUnit.Unit)
                        {
                            _expanded.Value = true;
                        }
                    }
                    else if (-OffsetX > _removeDistance.Compute(Bounds.Width / 4) && _expandCollapseSpeed < -3 * UiUnit.Unit)
                    {
                        // Reached only when the row sits left of its origin by more than the
                        // remove distance (resolved against a quarter of the width) and the
                        // release was a fast leftward flick.
                        CallDelegate("RemoveAll");
                    }

                    _dragVertical = false;
                }
            }
        }

        /// <summary>
        /// -1 never matches a real width, so the first Update snaps _offsetX straight to its target
        /// instead of animating.
        /// </summary>
        private int _lastWidth = -1;

        private Length _expandSpeed;
        private Length _returnSpeed;

        private float _offsetX;
        private float _offsetY;

        internal int OffsetY
        {
            get => (int)_offsetY;
            // Only the whole-pixel part is replaced and the fraction is kept: with _offsetY 5.75,
            // setting 8 gives 8.75, so the parent's integer corrections don't disturb the
            // sub-pixel return animation.
            set => _offsetY = value + (_offsetY - (float)Math.Truncate(_offsetY));
        }

        /// <summary>
        /// The last vertical drag delta; the parent swaps rows only in the direction this sign
        /// shows, and it is reset to 0 when a swap settles or Dragged changes.
        /// </summary>
        internal float LastOffsetYSign { get; set; }

        private Length _collapsedWidth;
        private Length _glueWidth;
        private Length _removeDistance;

        /// <summary>
        /// 0 means no touch owns the drag; the id comes from DragBegin and ties later drag gestures
        /// to that touch.
        /// </summary>
        private int _dragTouchId = 0;

        internal int OffsetX
        {
            get
            {
                // Small leftward pulls inside the glue width report 0, so the row stays put until
                // pulled past it: glue 20 with _offsetX -15 gives 0, while -25 gives -25.
                if (_offsetX < 0 && -(int)_offsetX < _glueWidth.Compute(0))
                {
                    return 0;
                }

                return (int)_offsetX;
            }
        }

        /// <summary>
        /// Running average of horizontal drag deltas that Update decays; it decides flicks on
        /// release and whether a left pull springs back.
        /// </summary>
        float _expandCollapseSpeed = 0;

        TransitionEffect _dragTransitionEffect;
        TransitionEffect _removeTransitionEffect;

        /// <summary>
        /// Stored as a step rate: Init turns DragAnimationTime T into 1000 / T (250 gives 4) and
        /// Update adds time times this to _draggedFactor.
        /// </summary>
        float _dragAnimationSpeed;
        /// <summary>
        /// Kept between 0 and 1; it is the strength of the drag effect in Draw.
        /// </summary>
        float _draggedFactor = 0;
        bool _dragVertical = false;

        /// <summary>
        /// Called after view is added to parent.
        /// </summary>
        protected override void OnAdded()
        {
            base.OnAdded();

            // The row needs the container for layout and draw ordering, so any other parent is
            // refused at once.
            NotificationsView = Parent as UiNotificationsView;

            if (NotificationsView == null)
            {
                throw new Exception("Missing NotificationsView parent.");
            }
        }

        /// <summary>
        /// Initialize from definition.
        /// </summary>
        /// <param name="controller">Current controller.</param>
        /// <param name="binding">Current binding.</param>
        /// <param name="definition">Definition from which elements will be instantiated.</param>
        /// <returns>True if successful.</returns>
        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiNotificationClassView));

            _expanded = DefinitionResolver.GetShared<bool>(Controller, Binding, file["Expanded"], false);
            _collapsedWidth = DefinitionResolver.Get(Controller, Binding, file["CollapsedWidth"], Length.Zero);
            _glueWidth = DefinitionResolver.Get(Controller, Binding, file["GlueWidth"], Length.Zero);
            // RemoveDistance is optional; its default is used whenever the markup leaves it out.
            _removeDistance = DefinitionResolver.Get(Controller, Binding, file["RemoveDistance"], new Length(0, 1, 0, 0, 0));

            _expandSpeed = DefinitionResolver.Get(Controller, Binding, file["ExpandSpeed"], Length.Zero);
            _returnSpeed = DefinitionResolver.Get(Controller, Binding, file["ReturnSpeed"], Length.Zero);
            _dragAnimationSpeed = DefinitionResolver.Get(Controller, Binding, file["DragAnimationTime"], 0);

            // With no animation time given, the rate falls back to 1000 / 0.1 = 10000, so the drag
            // factor reaches its end in one or two updates.
            if (_dragAnimationSpeed == 0)
            {
                _dragAnimationSpeed = 1000 / 0.1f;
            }
            else
            {
                _dragAnimationSpeed = 1000 / _dragAnimationSpeed;
            }

            RegisterDelegate("Clicked", file["Clicked"]);
            RegisterDelegate("Dragged", file["Dragged"]);
            RegisterDelegate("RemoveAll", file["RemoveAll"]);

            // Drag begin, free and vertical drags, drag completion and double tap are the only
            // gestures OnGesture acts on.
            EnabledGestures =
                GestureType.DoubleTap |
                GestureType.DragComplete |
                GestureType.FreeDrag |
                GestureType.VerticalDrag |
                GestureType.DragBegin;


            // Both effects are optional; when one is missing, Draw falls back to the other or to
            // no transform.
            if (file["DragTransitionEffect"] != null)
            {
                _dragTransitionEffect = (file["DragTransitionEffect"] as DefinitionFile).CreateInstance(Controller, Binding) as TransitionEffect;
            }

            if (file["RemoveTransitionEffect"] != null)
            {
                _removeTransitionEffect = (file["RemoveTransitionEffect"] as DefinitionFile).CreateInstance(Controller, Binding) as TransitionEffect;
            }


            return true;
        }

        /// <summary>
        /// Update view state.
        /// </summary>
        /// <param name="time">Delta time in milliseconds since last update.</param>
        protected override void Update(float time)
        {
            base.Update(time);

            bool redraw = false;

            if (_expandCollapseSpeed != 0)
            {
                // The speed shrinks in proportion to itself each update; with time 0.25 a speed of
                // 20 becomes 15.
                _expandCollapseSpeed -= time * _expandCollapseSpeed;
            }

            // While dragged vertically the effect strength climbs to 1, and otherwise falls back
            // to 0, with a redraw on each step.
            if (_dragVertical)
            {
                if(_draggedFactor < 1)
                {
                    _draggedFactor += time * _dragAnimationSpeed;
                    _draggedFactor = Math.Min(1, _draggedFactor);
                    AppMain.Redraw(this);
                }
            }
            else
            {
                if(_draggedFactor > 0)
                {
                    _draggedFactor -= time * _dragAnimationSpeed;
                    _draggedFactor = Math.Max(0, _draggedFactor);
                    AppMain.Redraw(this);
                }
            }
            
            if (Dragged)
            {
                // While the finger holds but has slowed below 2 units, a leftward pull springs
                // back toward 0 at the expand speed, so a paused removal pull retracts.
                if (Math.Abs(_expandCollapseSpeed) < 2 * UiUnit.Unit)
                {
                    if (_offsetX < 0)
                    {
                        _offsetX += (float)_expandSpeed.ComputeDouble() * time;
                        _offsetX = Math.Min(0, _offsetX);
                        redraw = true;
                    }
                }
            }
            else
            {
                // Target position, for example width 300 and collapsed width 40 give 260 when
                // collapsed and 0 when expanded.
                float toPos = _expanded.Value ? 0 : Bounds.Width - _collapsedWidth.Compute(0);

                // On the first update or after a resize the row jumps to the target, since the old
                // offset was measured for a different width.
                if (_lastWidth != Bounds.Width)
                {
                    _offsetX = toPos;
                    _lastWidth = Bounds.Width;
                    redraw = true;
                }

                // The offset moves toward the target at the expand speed and is clamped, so it
                // never overshoots.
                if (_offsetX < toPos)
                {
                    _offsetX += (float)_expandSpeed.ComputeDouble() * time;
                    _offsetX = Math.Min(toPos, _offsetX);
                    redraw = true;
                }
                else if (_offsetX > toPos)
                {
                    _offsetX -= (float)_expandSpeed.ComputeDouble() * time;
                    _offsetX = Math.Max(toPos, _offsetX);
                    redraw = true;
                }


                if (_offsetY != 0)
                {
                    // The vertical offset returns to 0 at the return speed, limited to what
                    // remains: offset 10 with a step of 4 goes 6, 2, then 0.
                    _offsetY -= Math.Sign(_offsetY) * Math.Min((float)_returnSpeed.ComputeDouble() * time, Math.Abs(_offsetY));
                    redraw = true;
                }
            }

            if (redraw)
            {
                // Offsets only turn into bounds in the container's layout pass, so it is asked to
                // run on its next Update.
                NotificationsView.ShouldProcessChildBounds();
                AppMain.Redraw(this);
            }
        }

        /// <summary>
        /// Draw current view.
        /// </summary>
        /// <param name="parameters">Drawing parameters</param>
        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            
            // Remove strength is twice the fraction of width pulled left, capped at 0.8: OffsetX
            // -60 on width 300 gives 0.4, and rightward offsets give 0.
            float factor = Math.Max(0, Math.Min(0.8f, (-(float)OffsetX / Bounds.Width) * 2f));
            TransitionEffect transitionEffect = _draggedFactor > 0 ? _dragTransitionEffect : null;
            TransitionEffect removeTransitionEffect = factor > 0 ? _removeTransitionEffect : null;
            float strength = _draggedFactor > 0 ? _draggedFactor : factor;
            // The drag effect wins while _draggedFactor is above 0, and then its factor is the
            // strength; otherwise the remove effect uses the pull factor.
            TransitionEffect effect = transitionEffect ?? removeTransitionEffect;
            // A copy is changed, so the opacity and transform change applies only to this row and
            // its contents.
            UiViewDrawParameters updated = parameters;

            float opacity = 1;
            Matrix matrix = Matrix.Identity;

            if (effect != null)
            {
                effect.Get(strength, parameters.TransitionRectangle, ScreenBounds, out matrix, out opacity);

                updated.DrawBatch.PushTransform(matrix);
                updated.Opacity *= opacity;
            }

            base.Draw(ref updated);

            // The pushed transform has to be popped after the base draw, or it would carry over
            // onto every view drawn later.
            if (effect != null)
            {
                updated.DrawBatch.PopTransform();
            }
        }

        /// <summary>
        /// Called on gestures.
        /// </summary>
        /// <param name="gesture">Gesture to apply.</param>
        protected override void OnGesture(Gesture gesture)
        {
            switch (gesture.GestureType)
            {
                case GestureType.DragBegin:
                    // Only a drag starting inside the row claims it: the touch id is recorded and
                    // the pointer captured, and gestures from other touches are ignored.
                    if (ScreenBounds.Contains(gesture.Position))
                    {
                        _dragTouchId = gesture.TouchId;
                        gesture.CapturePointer(this);
                    }
                    break;

                case GestureType.DoubleTap:
                    if (ScreenBounds.Contains(gesture.Position))
                    {
                        // A double tap on a collapsed row expands it; on an already expanded row
                        // it raises Clicked instead.
                        if (!_expanded.Value)
                        {
                            _expanded.Value = true;
                        }
                        else
                        {
                            CallDelegate("Clicked");
                        }

                        gesture.SetHandled();
                    }
                    break;

                case GestureType.DragComplete:
                case GestureType.ReleasePointer:
                    // Ending the drag through Dragged = false runs the release logic: flick expand
                    // or collapse, or RemoveAll.
                    if (gesture.TouchId == _dragTouchId)
                    {
                        _dragTouchId = 0;
                        Dragged = false;
                    }
                    break;

                case GestureType.FreeDrag:
                    if (gesture.TouchId == _dragTouchId)
                    {
                        Dragged = true;
                        gesture.SetHandled();

                        // Movement toward the row while the finger is still beyond its near edge
                        // is ignored, so the row doesn't move until the finger is back over it.
                        if (gesture.Offset.X > 0)
                        {
                            if (ScreenBounds.Left > gesture.Position.X)
                            {
                                return;
                            }
                        }

                        if (gesture.Offset.X < 0)
                        {
                            if (ScreenBounds.Right < gesture.Position.X)
                            {
                                return;
                            }
                        }

                        _offsetX += gesture.Offset.X;
                        // Averages the previous speed with this delta: 10 then 20 gives 15.
                        _expandCollapseSpeed = (_expandCollapseSpeed + gesture.Offset.X) / 2f;

                        int width = Bounds.Width - _collapsedWidth.Compute(0);
                        // The offset is held between minus the full width (pulled completely off)
                        // and the collapsed position.
                        _offsetX = Math.Max(-Bounds.Width, Math.Min(width, _offsetX));

                        // While dragging, the expanded flag follows which half the row is in: with
                        // a collapsed position of 260 it counts as expanded below 130.
                        _expanded.Value = _offsetX < width / 2;

                        NotificationsView.ShouldProcessChildBounds();
                    }
                    break;

                case GestureType.VerticalDrag:
                    if (gesture.TouchId == _dragTouchId)
                    {
                        // Marking the drag vertical starts the drag effect and makes the container
                        // draw this row on top and check it for swaps.
                        Dragged = true;
                        _dragVertical = true;
                        // Same rule as horizontal drags: vertical movement is ignored until the
                        // finger is back over the row.
                        if (gesture.Offset.Y > 0)
                        {
                            if (ScreenBounds.Top > gesture.Position.Y)
                            {
                                return;
                            }
                        }

                        if (gesture.Offset.Y < 0)
                        {
                            if (ScreenBounds.Bottom < gesture.Position.Y)
                            {
                                return;
                            }
                        }

                        _offsetY += gesture.Offset.Y;
                        // The container swaps rows only in the direction of this last delta.
                        LastOffsetYSign = gesture.Offset.Y;
                        gesture.SetHandled();
                        NotificationsView.ShouldProcessChildBounds();
                    }
                    break;
            }
        }
    }
}

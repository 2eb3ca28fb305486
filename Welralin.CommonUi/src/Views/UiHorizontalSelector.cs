/*
 * Shows a horizontally scrolling row of equally wide titled elements, lets the user pick one by
 * tapping, and keeps the selected element centred. Items come from a provider through the
 * IItemsConsumer callbacks, which keep the element list up to date and shift the scroll offset so
 * the selection stays in place. Draw lays out the elements relative to the scroll offset and, when
 * flagged, records each visible element's rectangle; gesture handling later uses those rectangles
 * for hit testing. After the user drags, Update waits ReturnTime and then eases the scroll offset
 * back to the selected element. The scrolling service is created in OnAdded, so it exists only
 * once the view has been added.
 */
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Interfaces;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
using System;
using System.Collections.Generic;

namespace Welralin.CommonUi.Views
{
    public class UiHorizontalSelector : UiView, IItemsConsumer, IScrolledElement
    {
        /// <summary>
        /// Registers the selector's attributes and drawables in the definition file; Init later
        /// resolves them against the controller and binding.
        /// </summary>
        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            var parser = new DefinitionParser(node);

            file["Items"] = parser.ParseDelegate("Items");
            file["Selection"] = parser.ParseDelegate("Selection");
            file["ElementWidth"] = parser.ParseLength("ElementWidth");
            file["ReturnTime"] = parser.ParseInt("ReturnTime");
            file["ReturnSpeed"] = parser.ParseDouble("ReturnSpeed");
            file["MaxScrollExceed"] = parser.ParseLength("MaxScrollExceed");
            file["ExceedRule"] = parser.ParseEnum<ScrollingService.ExceedRule>("ExceedRule");

            foreach (XNode child in node.Nodes)
            {
                // Only the UiHorizontalSelector.Drawables child is read; its entries become
                // ButtonDrawable definitions stored under "Drawables", and each of them paints
                // every drawn element.
                if (child.Tag == "UiHorizontalSelector.Drawables")
                {
                    UiView.ParseDrawables(child, file, typeof(ButtonDrawable), "Drawables");
                }
            }
        }

        /// <summary>
        /// Lock taken by the IItemsConsumer callbacks so that list edits from the provider do not
        /// interleave with one another.
        /// </summary>
        readonly object _syncItems = new object();
        readonly List<ITitleElement> _elements = new List<ITitleElement>();
        /// <summary>
        /// Screen rectangles of the elements that were visible at the last refilling Draw, keyed by
        /// element; OnGesture hit-tests pushes against them.
        /// </summary>
        readonly Dictionary<ITitleElement, Rectangle> _elementsBounds = new Dictionary<ITitleElement, Rectangle>();
        /// <summary>
        /// Set whenever the scroll offset, the element list or the selection changes, so the next
        /// Draw rebuilds _elementsBounds; Draw clears it when it finishes.
        /// </summary>
        bool _refillBounds = true;

        IItemsProvider _items;
        readonly List<ButtonDrawable> _drawables = new List<ButtonDrawable>();
        SharedValue<ITitleElement> _selection;
        Length _elementWidth;

        /// <summary>
        /// Element under the finger that started a push, together with that finger's touch id; a
        /// _pointerId of 0 means no push is being tracked.
        /// </summary>
        ITitleElement _pushed;
        int _pointerId;
        /// <summary>
        /// Seconds left before Update starts returning the scroll to the selection; it is reloaded
        /// with _returnTime whenever a gesture moves the scroll.
        /// </summary>
        float _timeToReturn;
        float _returnSpeed;
        float _returnTime;
        private ScrollingService _scrollingService;
        private Scroller _scroller;
        private Length _maxScrollExceed;
        /// <summary>
        /// Horizontal scroll limit, recomputed on every Draw and reported through
        /// IScrolledElement.MaxScrollX.
        /// </summary>
        private int _maxScroll;
        /// <summary>
        /// Scroll offset seen in the previous Update, used to notice scrolling that did not come
        /// through gestures.
        /// </summary>
        private float _lastScrollPosition;

        ScrollingService.ExceedRule _rule;

        public UiHorizontalSelector()
        {

        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            var file = new DefinitionFileWithStyle(definition, typeof(UiHorizontalSelector));

            // The Items value must resolve to an IItemsProvider; subscribing registers this view
            // for its Added, Removed, RemovedAll and Recalculate callbacks.
            _items = DefinitionResolver.GetValueFromMethodOrField(Controller, Binding, file["Items"]) as IItemsProvider;
            _items.Subscribe(this);

            _selection = DefinitionResolver.GetShared<ITitleElement>(Controller, Binding, file["Selection"], null);
            _elementWidth = DefinitionResolver.Get(Controller, Binding, file["ElementWidth"], Length.Default);

            _returnSpeed = (float)DefinitionResolver.Get(Controller, Binding, file["ReturnSpeed"], 1.0d);
            // ReturnTime is given in milliseconds and stored in seconds, so the default of 1000
            // becomes a one-second delay.
            _returnTime = DefinitionResolver.Get(Controller, Binding, file["ReturnTime"], 1000) / 1000f;

            _maxScrollExceed = DefinitionResolver.Get(Controller, Binding, file["MaxScrollExceed"], new Length(10, 0));

            _rule = DefinitionResolver.Get(Controller, Binding, file["ExceedRule"], default(ScrollingService.ExceedRule));

            var drawables = file["Drawables"] as List<DefinitionFile>;
            if (drawables != null)
            {
                foreach (var drawable in drawables)
                {
                    ButtonDrawable instance = drawable.CreateInstance(Controller, Binding) as ButtonDrawable;
                    if (instance != null)
                    {
                        _drawables.Add(instance);
                    }
                }
            }

            // A new selection cancels any pending delay, so the next Update starts moving toward
            // the selected element at once; it also forces the bounds to be rebuilt.
            _selection.ValueChanged += (v) =>
            {
                _timeToReturn = 0;
                _refillBounds = true;
            };

            return true;
        }

        protected override void OnAdded()
        {
            base.OnAdded();

            // Scrolling is horizontal only. The service and scroller are created here rather than
            // in Init, so gestures and updates depend on the view having been added.
            // MultifingerPan is enabled so that finger moves reach the drag-out check in
            // OnGesture.
            var orientation = Scroller.Mode.X;
            _scrollingService = new ScrollingService(this, _rule, _maxScrollExceed);
            _scroller = new Scroller(this, orientation, _scrollingService);
            EnabledGestures |= GestureType.MultifingerPan;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            // Undoes the subscription made in Init and removes the scrolling service.
            _items.Unsubscribe(this);
            _scrollingService.Remove();
        }

        protected override void OnViewDisplayChanged(bool isDisplayed)
        {
            if (!isDisplayed)
            {
                _scroller.OnViewHidden();
            }
        }

        protected override void OnGesture(Gesture gesture)
        {

            // Scroll position before the scroller handles the gesture; a change means the user
            // dragged, which delays the snap-back by _returnTime and makes the stored bounds
            // stale.
            float lastScrollPosition = _scrollingService.ScrollPositionX;
            _scroller.OnGesture(gesture);

            if (_scrollingService.ScrollPositionX != lastScrollPosition)
            {
                _timeToReturn = _returnTime;
                _refillBounds = true;
            }

            // Once another view has captured the pointer, the pending push is dropped so that a
            // later tap cannot select its element.
            if (_pushed != null && gesture.PointerCapturedBy != null)
            {
                _pushed = null;
                _pointerId = 0;
            }

            switch (gesture.GestureType)
            {
                case GestureType.Push:

                    // Only the first finger to push is tracked. Hit testing uses the bounds from
                    // the last Draw, so a push before any Draw finds nothing.
                    if (_pointerId == 0)
                    {
                        foreach (var pair in _elementsBounds)
                        {
                            if (pair.Value.Contains(gesture.Position))
                            {
                                _pushed = pair.Key;
                                _pointerId = gesture.TouchId;
                                break;
                            }
                        }
                    }

                    break;

                case GestureType.Tap:

                    // An element is selected only when the tap comes from the finger that pushed;
                    // the push state is cleared either way.
                    if (_pointerId == gesture.TouchId)
                    {
                        if (_pushed != null)
                        {
                            _selection.Value = _pushed;
                        }

                        _pointerId = 0;
                        _pushed = null;
                    }

                    break;

                case GestureType.MultifingerPan:

                    // Dragging the pushing finger out of its element's rectangle cancels the push,
                    // so releasing the finger does not select. The push is also cancelled when the
                    // element no longer has a rectangle after a refill.
                    if (_pointerId == gesture.TouchId && _pushed != null)
                    {
                        Rectangle bounds;
                        if (_elementsBounds.TryGetValue(_pushed, out bounds))
                        {
                            if (!bounds.Contains(gesture.Position))
                            {
                                _pointerId = 0;
                                _pushed = null;
                            }
                        }
                        else
                        {
                            _pointerId = 0;
                            _pushed = null;
                        }
                    }

                    break;
            }
        }

        protected override void Update(float time)
        {
            base.Update(time);

            // Scroll changes that did not come through OnGesture, such as those made by the item
            // callbacks, still mark the bounds for rebuilding.
            if (_lastScrollPosition != _scrollingService.ScrollPositionX)
            {
                _lastScrollPosition = _scrollingService.ScrollPositionX;
                _refillBounds = true;
            }

            // While the post-drag delay runs, the scroll is left alone; a ReturnTime of zero
            // disables the delay.
            if (_timeToReturn > 0 && _returnTime > 0)
            {
                _timeToReturn -= time;
                return;
            }

            int width = _elementWidth.Compute(ScreenBounds.Width);

            int index = _elements.IndexOf(_selection.Value);
            if (index >= 0)
            {
                // Draw centres element i when the scroll offset equals i times the element width,
                // so this is the target offset for the selection.
                int position = width * index;
                
                if (position != _scrollingService.ScrollPositionX)
                {
                    // Moves toward the target by blending, in steps that each use at most 0.25 of
                    // the speed-scaled frame time. With speed 1 and a 0.016 s frame, one step
                    // covers 1.6% of the remaining distance. A scaled time of 0.6 gives blends of
                    // 0.6, 0.35 and 0.1.
                    time *= _returnSpeed;

                    while (time > 0)
                    {
                        _scrollingService.ScrollPositionX = time * position + (1 - time) * _scrollingService.ScrollPositionX;
                        time -= Math.Min(0.25f, time);
                    }

                    // Within one pixel, the offset snaps to the exact target so that easing ends
                    // and redraw requests stop.
                    if (Math.Abs(position - _scrollingService.ScrollPositionX) < 1)
                    {
                        _scrollingService.ScrollPositionX = position;
                    }

                    _refillBounds = true;
                    AppMain.Redraw(this);
                }
            }
        }


        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            // A fully transparent view draws nothing, and its bounds are not refilled either.
            float opacity = parameters.Opacity;
            if (opacity == 0f)
            {
                return;
            }

            base.Draw(ref parameters);

            AdvancedDrawBatch drawBatch = parameters.DrawBatch;
            Rectangle drawBounds = ScreenBounds;
            int elementWidth = _elementWidth.Compute(ScreenBounds.Width);
            // The first element's rectangle is centred in the view, then shifted left by the
            // scroll offset. For example, in a 400 px view at X 0 with 100 px elements and scroll
            // 200, element 0 starts at 150 - 200 = -50 and element 2 at 150, which centres it.
            drawBounds.X = drawBounds.Center.X - elementWidth / 2 - (int)_scrollingService.ScrollPositionX;
            drawBounds.Width = elementWidth;
            DrawButtonInfo info = new DrawButtonInfo()
            {
                Text = null,
                ButtonState = 0,
                Target = drawBounds,
                Opacity = opacity,
                EllapsedTime = parameters.EllapsedTime,
                Icon = null,
            };

            drawBatch.PushClip(ScreenBounds);

            // The scroll range is the total width of all elements plus the view width minus one
            // element. For example, 5 elements of 100 px in a 400 px view give 500 + 400 - 100 =
            // 800.
            _maxScroll = elementWidth * _elements.Count + ScreenBounds.Width - elementWidth;

            if (_refillBounds)
            {
                _elementsBounds.Clear();
            }
            
            // Elements lying wholly left of the view are skipped but still advance the position.
            // The loop stops once the next element starts past the right edge, so only visible
            // elements are drawn and recorded.
            for (int i = 0; i < _elements.Count; ++i)
            {
                if (drawBounds.Right >= ScreenBounds.Left)
                {
                    ITitleElement element = _elements[i];
                    info.Text = element.Title;
                    info.Target = drawBounds;

                    // The selected state wins over the pressed state when the pushed element is
                    // also the selected one.
                    if (element == _selection.Value)
                    {
                        info.ButtonState = ButtonState.Selected;
                    }
                    else if (element == _pushed)
                    {
                        info.ButtonState = ButtonState.Pressed;
                    }
                    else
                    {
                        info.ButtonState = ButtonState.Normal;
                    }

                    for (int j = 0; j < _drawables.Count; ++j)
                    {
                        ButtonDrawable current = _drawables[j];

                        current.DontForceRedraw();
                        current.Draw(drawBatch, info);
                    }

                    if (_refillBounds)
                    {
                        _elementsBounds.Add(element, drawBounds);
                    }
                }

                drawBounds.X += elementWidth;
                if (drawBounds.X > ScreenBounds.Right)
                {
                    break;
                }
            }

            drawBatch.PopClip();

            _refillBounds = false;
        }

        void IItemsConsumer.Added(object item, int index)
        {
            lock (_syncItems)
            {
                // An insertion at or before the selection's index moves the selection one slot
                // right, so the offset grows by one element width to keep it in place. For
                // example, a selection at index 2 with 100 px elements and offset 200 becomes
                // index 3 at offset 300.
                if (_selection.Value != null && _elements.IndexOf(_selection.Value) >= index)
                {
                    int width = _elementWidth.Compute(ScreenBounds.Width);
                    _scrollingService.ScrollPositionX += width;
                }

                _elements.Insert(index, item as ITitleElement);
                _refillBounds = true;
            }
        }

        void IItemsConsumer.Removed(object item)
        {
            lock (_syncItems)
            {
                // Indices are taken before removal. Removing an element at or before the selected
                // one, including the selected one itself, moves the offset back by one width.
                if (_selection.Value != null)
                {
                    int index0 = _elements.IndexOf(_selection.Value);
                    int index = _elements.IndexOf(item as ITitleElement);
                    if (index0 >= index)
                    {
                        int width = _elementWidth.Compute(ScreenBounds.Width);
                        _scrollingService.ScrollPositionX -= width;
                    }
                }

                _elements.Remove(item as ITitleElement);
                _refillBounds = true;
            }
        }

        void IItemsConsumer.RemovedAll()
        {
            lock (_syncItems)
            {
                _elements.Clear();
                _refillBounds = true;
                // With no elements left, the offset returns to the start.
                _scrollingService.ScrollPositionX = 0;
            }
        }

        void IItemsConsumer.Recalculate()
        {
            lock (_syncItems)
            {
                // Rebuilds the list from the provider in its order; entries that are not
                // ITitleElement are stored as null by the as cast.
                _elements.Clear();

                for (int i = 0; i < _items.Count; ++i)
                {
                    _elements.Add(_items.ElementAt(i) as ITitleElement);
                }

                _refillBounds = true;
                
                // Jumps straight to the offset that centres the selection in the rebuilt list,
                // without easing.
                if (_selection.Value != null)
                {
                    int index = _elements.IndexOf(_selection.Value);
                    if (index >= 0)
                    {
                        int width = _elementWidth.Compute(ScreenBounds.Width);
                        _scrollingService.ScrollPositionX = index * width;
                    }
                }
            }
        }

        Rectangle IScrolledElement.ScreenBounds
        {
            get { return ScreenBounds; }
        }

        int IScrolledElement.MaxScrollX
        {
            // Value computed by the most recent Draw; it is zero before the first Draw.
            get { return _maxScroll; }
        }

        int IScrolledElement.MaxScrollY
        {
            // Vertical scrolling is disabled.
            get { return 0; }
        }

        ScrollingService IScrolledElement.ScrollingService
        {
            get
            {
                return _scrollingService;
            }
        }

        /// <summary>
        /// Items must implement this so that Draw can pass Title as the button text.
        /// </summary>
        public interface ITitleElement
        {
            string Title { get; }
        }
    }
}

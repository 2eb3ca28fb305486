/*
 * Container that stacks one row per notification data type, creating each row from the template
 * registered for that item type. Items come from an IItemsProvider whose callbacks only set a
 * locked flag, and Update then rebuilds children and layout in the view's own update.
 * ProcessChildBounds lays rows from top to bottom in _sortList order, adding each row's own
 * offsets. It also swaps a dragged row with a neighbour once the row crosses that neighbour's
 * centre in the drag direction. Draw paints the dragged row last so it appears above the others.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Themes;
using Sitana.Framework.Ui.Views.Layouts;
using Sitana.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Sitana.Framework.Xml;
using Sitana.Framework.Cs;

namespace Welralin.FenveTec.Views
{
    /// <summary>
    /// Notifications displayed on full board border.
    /// </summary>
    public class UiNotificationsView : UiContainer, IItemsConsumer
    {
        /// <summary>
        /// Update <see cref="DefinitionFile"/> with parameters from node.
        /// </summary>
        /// <param name="node">Node with parameters.</param>
        /// <param name="file">Definition to update.</param>
        new public static void Parse(XNode node, DefinitionFile file)
        {
            // Base container attributes go into the same definition before this view's own keys.
            UiContainer.Parse(node, file);

            DefinitionParser parser = new DefinitionParser(node);

            file["ClassRegistered"] = parser.ParseDelegate("ClassRegistered");
            file["Items"] = parser.ParseDelegate("Items");
            file["DefaultRowHeight"] = parser.ParseLength("DefaultRowHeight");

            // Templates are keyed by exact data type; the types list pairs each type with its
            // still-unresolved RowHeight, which Init copies into _sizes.
            Dictionary<Type, DefinitionFile> templates = new Dictionary<Type, DefinitionFile>();

            List<Pair<Type, object>> types = new List<Pair<Type, object>>();

            foreach (XNode child in node.Nodes)
            {
                if (child.Tag == "UiNotificationsView.Template")
                {
                    // In check mode each error below is only logged and parsing goes on; otherwise
                    // loading stops with an exception.
                    if (child.Nodes.Count != 1)
                    {
                        string error = node.NodeError("UiNotificationsView.ItemTemplate must have exactly 1 child.");

                        if (DefinitionParser.EnableCheckMode)
                        {
                            ConsoleEx.WriteLine(error);
                        }
                        else
                        {
                            throw new Exception(error);
                        }
                    }

                    // A template has to name its DataType, since rows are matched to items by
                    // type.
                    if (string.IsNullOrEmpty(child.Attribute("DataType")))
                    {
                        string error = node.NodeError("UiNotificationsView default template not supported.");

                        if (DefinitionParser.EnableCheckMode)
                        {
                            ConsoleEx.WriteLine(error);
                        }
                        else
                        {
                            throw new Exception(error);
                        }
                    }
                    else
                    {
                        // The type name is looked up at run time, and a name that cannot be found
                        // yields null.
                        Type dataType = Type.GetType(child.Attribute("DataType"));

                        if (dataType == null)
                        {
                            string error = node.NodeError("Cannot find type: {0}", child.Attribute("DataType"));

                            if (DefinitionParser.EnableCheckMode)
                            {
                                ConsoleEx.WriteLine(error);
                            }
                            else
                            {
                                throw new Exception(error);
                            }
                        }

                        DefinitionParser templateFile = new DefinitionParser(child);

                        // RowHeight is kept as a parsed value and resolved against the controller
                        // and binding on each layout pass.
                        object rowHeight = templateFile.ParseLength("RowHeight");

                        types.Add(new Pair<Type, object>(dataType, rowHeight));

                        // Dictionary.Add throws when a second template names the same DataType.
                        templates.Add(dataType, DefinitionFile.LoadFile(child.Nodes[0]));
                    }
                }
            }

            file["Templates"] = templates;
            file["Types"] = types;
        }

        /// <summary>
        /// _sizes maps a type to its unresolved row height; _positions keeps each type's rest slot
        /// from the last layout, without offsets, and these slots are used as swap thresholds.
        /// </summary>
        private Dictionary<Type, object> _sizes = new Dictionary<Type, object>();
        private Dictionary<Type, Rectangle> _positions = new Dictionary<Type, Rectangle>();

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

            DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiNotificationsView));

            _templates = file["Templates"] as Dictionary<Type, DefinitionFile>;
            List<Pair<Type, object>> types = file["Types"] as List<Pair<Type, object>>;

            for (int i = 0; i < types.Count; i++)
            {
                Pair<Type, object> attribType = types[i];
                _sizes.Add(attribType.First, attribType.Second);
            }

            // Subscribing routes provider changes to the IItemsConsumer methods below; OnRemoved
            // unsubscribes again.
            _items = (IItemsProvider)DefinitionResolver.GetValueFromMethodOrField(Controller, Binding, file["Items"]);

            _items.Subscribe(this);

            _defaultRowHeight = DefinitionResolver.Get(Controller, Binding, file["DefaultRowHeight"], Length.Zero);

            return true;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();

            _items.Unsubscribe(this);
        }

        /// <summary>
        /// Provider callbacks and Update both touch _recalculate only under this lock.
        /// </summary>
        object _recalcLock = new object();

        /// <summary>
        /// Starts true so the first Update builds the children from the items.
        /// </summary>
        bool _recalculate = true;
        /// <summary>
        /// Set by child rows through ShouldProcessChildBounds and cleared at the end of every
        /// Update.
        /// </summary>
        bool _processChildBounds = false;

        /// <summary>
        /// Draw current view.
        /// </summary>
        /// <param name="parameters">Drawing parameters</param>
        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            float opacity = parameters.Opacity;

            // A fully transparent container draws neither its background nor its children.
            if (opacity == 0)
            {
                return;
            }

            DrawBackground(ref parameters);

            UiViewDrawParameters updated = parameters;

            updated.Opacity = opacity;

            if (_clipChildren)
            {
                parameters.DrawBatch.PushClip(ScreenBounds);
            }

            // Only UiNotificationClassView children are drawn; the dragged one is held back and
            // drawn after the loop so it overlaps its neighbours.
            UiView dragged = null;

            for (int i = 0; i < _children.Count; i++)
            {
                var classView = _children[i] as UiNotificationClassView;

                if (classView != null)
                {
                    if (classView.Dragged)
                    {
                        dragged = classView;
                    }
                    else
                    {
                        classView.ViewDraw(ref updated);
                    }
                }
            }

            if (dragged != null)
            {
                dragged.ViewDraw(ref updated);
            }

            

            if (_clipChildren)
            {
                parameters.DrawBatch.PopClip();
            }
            
        }

        /// <summary>
        /// Row order by data type from top to bottom: types are added when their first view is
        /// created and reordered by drag swaps.
        /// </summary>
        private List<Type> _sortList = new List<Type>();

        private void ProcessChildBounds()
        {
            int yPos = 0;

            Rectangle rc = Rectangle.Empty;

            UiNotificationClassView dragged = null;

            for (int k = 0; k < _sortList.Count; k++)
            {
                Type type = _sortList[k];

                Length height = _defaultRowHeight;

                // Each type in _sortList comes from a created template, and every template put its
                // height into _sizes during Init.
                object sizes = _sizes[type];
                height = DefinitionResolver.Get(Controller, Binding, sizes, _defaultRowHeight);

                // Row heights are resolved against the container height.
                int heightValue = height.Compute(Bounds.Height);

                rc.X = 0;
                rc.Width = Bounds.Width;
                rc.Y = yPos;
                rc.Height = heightValue;

                if (type != null)
                {
                    // The row for a type is the first child whose bound item has exactly that
                    // type, so only that child is placed in the slot.
                    Predicate<UiView> predicate = new Predicate<UiView>((UiView c) => c.Binding.GetType() == type);

                    UiNotificationClassView view = _children.Find(predicate) as UiNotificationClassView;

                    // The rest slot is stored before margins and offsets are applied, so swap
                    // thresholds don't move with the finger.
                    _positions[type] = rc;

                    if (view != null)
                    {
                        // Margins shrink the slot, and the row's offsets shift it sideways and
                        // vertically within it.
                        rc.X = view.Margin.Left + view.OffsetX;
                        rc.Width = Bounds.Width - view.Margin.Width;
                        rc.Height = heightValue - view.Margin.Height;
                        rc.Y = yPos + view.PositionParameters.Margin.Top + view.OffsetY;
                        view.Bounds = rc;

                        if (view.Dragged)
                        {
                            dragged = view;
                        }
                    }
                }

                yPos += heightValue;
            }

            // The total of all row heights bounds where a dragged row may go.
            int maxHeight = yPos;

            bool retry = false;

            while (dragged != null)
            {
                rc = dragged.Bounds;

                // Overshoot goes back into OffsetY so the stored offset matches the clamped
                // position: rc.Y -12 adds 12 to OffsetY and puts the row at 0.
                if (rc.Y < 0)
                {
                    dragged.OffsetY -= rc.Y;
                    rc.Y = 0;
                    dragged.Bounds = rc;
                }
                else if (rc.Bottom > maxHeight)
                {
                    dragged.OffsetY -= rc.Bottom - maxHeight;
                    rc.Y = maxHeight - rc.Height;
                    dragged.Bounds = rc;
                }

                int top = dragged.Bounds.Top;
                int bottom = dragged.Bounds.Bottom;

                Type type = dragged.Binding.GetType();
                int index = _sortList.IndexOf(type);

                int top_index = index - 1;

                if (top_index >= 0)
                {
                    Type above = _sortList[top_index];

                    int aboveCenterY = _positions[above].Center.Y;

                    // The upward swap needs the row's top above the centre of the slot above and
                    // an upward last move: with the above slot at Y 0 and height 80 (centre 40), a
                    // top of 35 swaps.
                    if (top < aboveCenterY)
                    {
                        if (dragged.LastOffsetYSign < 0)
                        {
                            _sortList[top_index] = type;
                            _sortList[index] = above;
                            // Moving up one slot shifts the row's rest position up by the passed
                            // row's slot, so the offset grows by that height to keep it under the finger.
                            dragged.OffsetY += _positions[above].Height;
                            retry = true;

                            // Re-examines the same bounds at the new index, so a fast drag can
                            // pass several rows in one pass.
                            continue;
                        }
                    }
                }

                int bottom_index = index + 1;

                if (bottom_index < _sortList.Count)
                {
                    Type bellow = _sortList[bottom_index];

                    int bellowCenterY = _positions[bellow].Center.Y;

                    if (bottom > bellowCenterY)
                    {
                        // Mirror of the upward case: moving down a slot moves the rest position
                        // down by the passed row's height, so the offset shrinks by it.
                        if (dragged.LastOffsetYSign > 0)
                        {
                            _sortList[bottom_index] = type;
                            _sortList[index] = bellow;
                            retry = true;
                            dragged.OffsetY -= _positions[bellow].Height;
                            continue;
                        }
                    }
                }

                // Settled; clearing the sign stops further swaps until the next vertical drag
                // delta.
                dragged.LastOffsetYSign = 0;
                dragged = null;
            }

            if (retry)
            {
                // After any swap the whole layout runs again so every row takes its new slot.
                ProcessChildBounds();
            }

            AppMain.Redraw(this);

        }

        public override void RecalcLayout()
        {
            base.RecalcLayout();
            // Row bounds depend on the container size, so they are rebuilt after each base layout.
            ProcessChildBounds();
        }

        protected override void Update(float time)
        {
            base.Update(time);

            bool recalculate = false;

            lock (_recalcLock)
            {
                // The flag is taken and cleared under the lock, so a callback arriving during the
                // rebuild sets it again for the next Update.
                recalculate = _recalculate;
                _recalculate = false;
            }

            if (recalculate)
            {
                UpdateChildren();
                // A full rebuild also lays out bounds, which covers any pending child request.
                ProcessChildBounds();
            }
            else
            {
                if (_processChildBounds)
                {
                    ProcessChildBounds();
                }
            }

            _processChildBounds = false;

        }



        void UpdateChildren()
        {
            // Children whose item is no longer in the provider are removed; the index only
            // advances when nothing was removed at it.
            for (int i = 0; i < _children.Count;)
            {
                if (_items.Find<object>(o => o == _children[i].Binding) == null)
                {
                    _children[i].ViewRemoved();
                    _children.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            _newItemViews.Clear();

            // The provider is locked while it is enumerated, and new views are only collected
            // here, not yet added.
            lock (_items)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    object element = _items.ElementAt(i);

                    UiView view = _children.Find(e => e.Binding == element);

                    if (view == null)
                    {
                        Type type = element.GetType();

                        DefinitionFile definition = null;

                        // Items whose exact type has no template get no view.
                        if (_templates.TryGetValue(type, out definition))
                        {
                            view = (UiView)definition.CreateInstance(Controller, element);

                            _newItemViews.Add(view);
                        }
                    }
                }
            }

            for (int i = 0; i < _newItemViews.Count; i++)
            {
                UiView view = _newItemViews[i];
                // Views are added outside the provider lock and given a zero-time update before
                // the layout pass that follows.
                Add(view);
                view.ViewUpdate(0);

                Type type = view.Binding.GetType();

                // A type joins the order list once, at the bottom, when its first view appears.
                if (!_sortList.Contains(type))
                {
                    _sortList.Add(type);
                }
            }
        }

        private Dictionary<Type, DefinitionFile> _templates;

        private Length _defaultRowHeight;

        private IItemsProvider _items;
        private List<UiView> _newItemViews = new List<UiView>();


        /// <summary>
        /// Only sets a flag; the layout runs in the next Update.
        /// </summary>
        public void ShouldProcessChildBounds()
        {
            _processChildBounds = true;
        }

        void IItemsConsumer.Recalculate()
        {
            // Each provider callback only marks the children for rebuild; the work happens in
            // Update.
            lock (_recalcLock)
            {
                _recalculate = true;
            }
        }

        void IItemsConsumer.Added(object item, int index)
        {
            lock (_recalcLock)
            {
                _recalculate = true;
            }
        }

        void IItemsConsumer.RemovedAll()
        {
            lock (_recalcLock)
            {
                _recalculate = true;
            }
        }

        void IItemsConsumer.Removed(object item)
        {
            lock (_recalcLock)
            {
                _recalculate = true;
            }
        }
    }
}

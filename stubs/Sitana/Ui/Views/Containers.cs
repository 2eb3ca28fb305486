// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Interfaces;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiBorder : UiContainer
    {
        protected bool ProcessGestureBeforeChildren;

        public static new void Parse(XNode node, DefinitionFile file) => UiContainer.Parse(node, file);
    }

    public class UiStackPanel : UiContainer
    {
        bool _horizontal;
        Length _spacing;

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiContainer.Parse(node, file);
            var p = new DefinitionParser(node);
            file["Mode"] = p.ParseString("Mode");
            file["Spacing"] = p.ParseLength("Spacing");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            _horizontal = string.Equals(DefinitionResolver.GetString(Controller, Binding, definition["Mode"]), "Horizontal", StringComparison.OrdinalIgnoreCase);
            _spacing = DefinitionResolver.Get(Controller, Binding, definition["Spacing"], Length.Zero);
            return true;
        }

        /// <summary>Children are created with the panel.</summary>
        public void ShouldCreateChildren() { }

        public override void RecalcLayout()
        {
            int offset = 0;
            foreach (UiView child in _children.ToArray())
            {
                RecalcLayout(child);
                if (!child.Visible) continue;
                var pp = child.PositionParameters;
                Point size = child.ComputeSize(Bounds.Width, Bounds.Height);
                Rectangle r = child.Bounds;
                if (_horizontal) { r.X = offset + pp.Margin.Left; if (!pp.WidthSet) r.Width = size.X; offset = r.Right + pp.Margin.Right + _spacing.Compute(); }
                else { r.Y = offset + pp.Margin.Top; if (!pp.HeightSet) r.Height = size.Y; offset = r.Bottom + pp.Margin.Bottom + _spacing.Compute(); }
                child.Bounds = r;
            }
        }
    }

    public class UiScrollView : UiContainer, IScrolledElement
    {
        public UiScrollView() { ScrollingService = new ScrollingService(this, ScrollingService.ExceedRule.Allow, Length.Zero); }

        public ScrollingService ScrollingService { get; private set; }
        public int MaxScrollX => 0;
        public int MaxScrollY => 0;

        public void ScrollToChild(UiView view, bool animate) { }
    }

    /// <summary>Shows one child at a time: the one at SelectedIndex (bindable).</summary>
    public class UiContentSlider : UiContainer
    {
        SharedValue<int> _selected = new SharedValue<int>(0);

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiContainer.Parse(node, file);
            file["SelectedIndex"] = new DefinitionParser(node).ParseInt("SelectedIndex");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            _selected = DefinitionResolver.GetShared(Controller, Binding, definition["SelectedIndex"], 0);
            return true;
        }

        public int SelectedIndex
        {
            get { return _selected.Value; }
            set { _selected.Value = value; AppMain.Current?.SetLayoutDirty(); }
        }

        public UiView SelectedChild
        {
            get { int i = SelectedIndex; return i >= 0 && i < _children.Count ? _children[i] : null; }
            set { int i = _children.IndexOf(value); if (i >= 0) SelectedIndex = i; }
        }

        public void ShowNext() { if (SelectedIndex < _children.Count - 1) SelectedIndex++; }
        public void ShowPrev() { if (SelectedIndex > 0) SelectedIndex--; }
        public void Switch(int index) => SelectedIndex = index;
        public void Switch(UiView view) => SelectedChild = view;

        public new void Insert(int index, UiView view) => base.Insert(index, view);

        public void RemoveAndInsertAt(UiView view, int index)
        {
            if (!_children.Remove(view)) return;
            _children.Insert(Math.Min(index, _children.Count), view);
        }
    }

    /// <summary>One child view per item of a bound IItemsProvider, made from the item's template.</summary>
    public class UiListBox : UiContainer, IItemsConsumer
    {
        protected int _showSpeed, _hideSpeed;
        IItemsProvider _items;
        List<KeyValuePair<Type, DefinitionFile>> _templates;
        volatile bool _dirty;

        public ScrollingService ScrollingService { get; private set; }

        public UiListBox() { ScrollingService = new ScrollingService(null, ScrollingService.ExceedRule.Allow, Length.Zero); }

        /// <summary>Items="{List}"; the template is the child element, or "UiListBox.Template"
        /// elements (DataType="Type.Name" picks the item type) each holding one view.</summary>
        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            var p = new DefinitionParser(node);
            file["Items"] = p.ParseString("Items");
            var templates = new List<KeyValuePair<Type, DefinitionFile>>();
            foreach (XNode child in node.Nodes)
            {
                if (!child.Tag.EndsWith("Template"))
                {
                    if (!child.Tag.Contains(".")) templates.Add(new KeyValuePair<Type, DefinitionFile>(null, DefinitionFile.LoadFile(child)));
                    continue;
                }
                string dataType = child.Attribute("DataType");
                Type type = string.IsNullOrEmpty(dataType) ? null : TypeFinder.Find(dataType) ?? throw new DefinitionException(child.NodeError("Unknown type: " + dataType));
                templates.AddRange(child.Nodes.Select(n => new KeyValuePair<Type, DefinitionFile>(type, DefinitionFile.LoadFile(n))));
            }
            file["Templates"] = templates;
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            _templates = definition["Templates"] as List<KeyValuePair<Type, DefinitionFile>> ?? new List<KeyValuePair<Type, DefinitionFile>>();
            _items = DefinitionResolver.GetValueFromMethodOrField(Controller, Binding, definition["Items"]) as IItemsProvider;
            _items?.Subscribe(this);
            Sync();
            return true;
        }

        void IItemsConsumer.Added(object item, int index) => _dirty = true;
        void IItemsConsumer.Removed(object item) => _dirty = true;
        void IItemsConsumer.RemovedAll() => _dirty = true;
        void IItemsConsumer.Recalculate() => _dirty = true;

        protected override void Update(float time)
        {
            if (_dirty) Sync();
            base.Update(time);
        }

        /// <summary>Makes the children match the items, in order, keeping the views of items still present.</summary>
        void Sync()
        {
            _dirty = false;
            if (_items == null) return;
            var items = new List<object>();
            lock (_items)
                for (int i = 0; i < _items.Count; i++) items.Add(_items.ElementAt(i));

            foreach (UiView old in _children.Where(c => !items.Contains(c.Binding)).ToArray()) Remove(old);
            var views = new List<UiView>();
            foreach (object item in items)
            {
                UiView view = _children.FirstOrDefault(c => ReferenceEquals(c.Binding, item) && !views.Contains(c));
                if (view == null)
                {
                    DefinitionFile template = _templates.FirstOrDefault(t => t.Key != null && t.Key.IsInstanceOfType(item)).Value
                                           ?? _templates.FirstOrDefault(t => t.Key == null).Value;
                    view = template?.CreateInstance(Controller, item) as UiView;
                    if (view == null) continue;
                    view.Parent = this;
                    if (IsAttached) view.DoAttach();
                }
                views.Add(view);
            }
            _children.Clear();
            _children.AddRange(views);
            AppMain.Current?.SetLayoutDirty();
        }

        public Rectangle BoundsOf(object item) => _children.FirstOrDefault(c => c.Binding == item)?.Bounds ?? Rectangle.Empty;

        public T FirstVisible<T>() => _children.Select(c => c.Binding).OfType<T>().FirstOrDefault();

        public T ItemFromPoint<T>(Point point) => _children.Where(c => c.ScreenBounds.Contains(point)).Select(c => c.Binding).OfType<T>().FirstOrDefault();

        public void LockVisible(object item, double time = 0) { }

        public void Show(object item, int offset = 0) { }
    }

    /// <summary>A stack of pages; closed pages leave at the next update.</summary>
    public class UiNavigationView : UiContainer
    {
        public event Action<UiPage> OnPageAdded;

        public UiPage TopPage => _children.OfType<UiPage>().LastOrDefault();

        public static new void Parse(XNode node, DefinitionFile file) => UiContainer.Parse(node, file);

        internal void Push(UiPage page)
        {
            Add(page);
            OnPageAdded?.Invoke(page);
        }

        internal void CloseAll() { foreach (UiPage page in _children.OfType<UiPage>()) page.Close(); }

        internal void CloseTop() => _children.OfType<UiPage>().LastOrDefault(p => !p.Closing)?.Close();

        internal void ClearBelowTop()
        {
            UiPage top = TopPage;
            foreach (UiPage page in _children.OfType<UiPage>().Where(p => p != top).ToArray()) Remove(page);
        }

        protected override void Update(float time)
        {
            base.Update(time);
            foreach (UiPage page in _children.OfType<UiPage>().Where(p => p.Closing).ToArray()) Remove(page);
        }
    }

    public class UiPage : UiContainer
    {
        public float HideSpeed { get; set; }
        public TransitionEffect ShowTransitionEffect { get; set; }
        public TransitionEffect HideTransitionEffect { get; set; }
        internal bool Closing { get; private set; }

        public static new void Parse(XNode node, DefinitionFile file) => UiContainer.Parse(node, file);

        internal void Close()
        {
            Closing = true;
            DisplayVisibility = 0;
        }

        internal static UiPage Wrap(UiView root)
        {
            var page = new UiPage { Controller = root.Controller };
            page.SetBinding(root.Binding);
            page.Insert(0, root);
            return page;
        }
    }
}

// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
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
}
